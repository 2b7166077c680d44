/*
 * Wraps Revit API work for the Flex add-in: finding, creating, duplicating, renaming and deleting
 * 3D views whose type is named FlexViewTypeName, listing printable views and schedules, exporting
 * a view to a PNG plus a base64 JPEG thumbnail, and exporting the model and its Revit links to
 * IFC. Each change made to a Revit document runs inside its own Transaction. ExportIfcModel writes
 * the host IFC and, when the configuration asks for it, goes through ExportLinks and
 * ExportLinkedDocuments to write one IFC per usable link instance together with that instance's
 * transform. ProcessIfcModel then reads a list of that shape from the message model, expecting the
 * host file first, adds schedule data to the host file and wraps each linked file's root
 * placements in its transform. The one shared state touched here is ElementMap, which
 * ProcessIfcModel initialises and clears around its work.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Flex.Desktop.Addin.Exporter;
using Flex.Desktop.Addin.IfcOptions;
using Flex.Desktop.Addin.Utilities;
using Flex.Desktop.Addin.ViewModels;
using Flex.Revit.Addin.ViewModels;
using Flex.Revit.Addin.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Xbim.Common;
using Xbim.IO.FileModel;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Flex.Comms.Client;
using LinkedExportWithTransform = Flex.Revit.Addin.Services.LinkedExportWithTransform;
using File = System.IO.File;
using View = Autodesk.Revit.DB.View;

namespace Flex.Desktop.Addin.Services
{
    public static class RevitService
    {
        /// <summary>
        /// Type name that marks a 3D view as a Flex view; IsTemplateView and GetFlex3DViews compare
        /// view type names against it, and CreateDefaultFlexView3D creates a type with this name
        /// when the project has none.
        /// </summary>
        public const string FlexViewTypeName = "Flex Communication View";
        /// <summary>
        /// Default name for the view made by CreateDefaultFlexView3D when the caller passes no
        /// name.
        /// </summary>
        public const string FlexDefaultViewName = "Flex Default Communication Template";

        /// <summary>
        /// Creates a new view to serve as the default view for the project
        /// </summary>
        /// <returns>Information  about the created view</returns>
        public static FlexViewMetaData CreateDefaultFlexView3D(Document document, string viewName = FlexDefaultViewName)
        {
            // Type duplication and view creation share one transaction, so if the method throws
            // before Commit the transaction is disposed uncommitted and Revit rolls the partial
            // work back.
            using (var t = new Transaction(document, "Flex Create Default View"))
            {
                t.Start();
                // The query is lazy and is enumerated twice below, once for the fallback type and
                // once to look for an existing Flex type.
                var threeDViewFamilies = new FilteredElementCollector(document)
                    .OfClass(typeof(ViewFamilyType))
                    .Cast<ViewFamilyType>()
                    .Where(e => e.ViewFamily == ViewFamily.ThreeDimensional);

                var defaultFamily = threeDViewFamilies.FirstOrDefault();
                if (defaultFamily == null)
                    throw new FlexRevitException("No ViewFamilyTypes found in the project");

                //lets see if we already have the Flex type
                var flexViewFamily = threeDViewFamilies.FirstOrDefault(x => x.Name == FlexViewTypeName);
                // The first 3D family type is copied under the Flex name only when no type of that
                // name exists, so repeated calls reuse a single Flex type instead of adding one
                // per call.
                if (flexViewFamily == null)
                    flexViewFamily = defaultFamily.Duplicate(FlexViewTypeName) as ViewFamilyType;

                var defaultView = View3D.CreatePerspective(document, flexViewFamily.Id);
                if (defaultView != null)
                {
                    defaultView.Name = viewName;

                    // Detail level is set through the VIEW_DETAIL_LEVEL parameter, which stores
                    // the ViewDetailLevel value as an integer.
                    var viewDetailLevel = defaultView.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL);
                    viewDetailLevel.Set((int)ViewDetailLevel.Fine);
                }
                t.Commit();

                return new FlexViewMetaData(defaultView);
            }
        }

        /// <summary>
        /// Returns how many elements a collector scoped to the message's template view finds, or 0
        /// when there is no active document, no template view id, or the id no longer resolves to
        /// an element.
        /// </summary>
        public static int CalculateViewSize(MessageViewModel messageData)
        {
            var doc = messageData.ActiveDocument;
            var viewUid = messageData.TemplateView?.View3dUniqueId;
            if (doc == null || viewUid == null)
                return 0;

            var view = doc.GetElement(viewUid);
            if (view == null)
                return 0;
            return new FilteredElementCollector(doc, view.Id).Count();
        }

        /// <summary>
        /// Checks whether this View has the Flex type or not
        /// </summary>
        public static bool IsTemplateView(Document document, View view)
        {
            // Resolves the view's type element and compares its name with FlexViewTypeName, so any
            // view whose type carries that name counts as a Flex view.
            var typeId = view.GetTypeId();
            return document.GetElement(typeId).Name == FlexViewTypeName;
        }

        /// <summary>
        /// Sets the Project Addres to the new name
        /// </summary>
        /// <param name="document"></param>
        /// <param name="newName"></param>
        public static void EditAddress(Document document, string newName)
        {
            // Revit only accepts document changes inside a started transaction, so the single
            // property write is wrapped in its own committed one.
            using (Transaction t = new Transaction(document, "Flex Edit Address"))
            {
                t.Start();
                document.ProjectInformation.Address = newName;
                t.Commit();
            }
        }

        public static void RenameBuilding(Document document, string newName)
        {
            using (Transaction t = new Transaction(document, "Flex Name Building"))
            {
                t.Start();
                document.ProjectInformation.Name = newName;
                t.Commit();
            }
        }

        /// <summary>
        /// Save is handed the document inside an open transaction, so any change it makes to the
        /// document is kept when the transaction commits.
        /// </summary>
        internal static void SaveCommunicationSettings(Document document, FlexSettings profileSettings)
        {
            using (var t = new Transaction(document, "Flex Save Settings"))
            {
                t.Start();
                profileSettings.Save(document);
                t.Commit();
            }
        }

        /// <summary>
        /// Gets the name a duplicate of the original view would receive, without keeping the duplicate
        /// </summary>
        /// <param name="messageData"></param>
        /// <param name="toCopy"></param>
        /// <returns>The view name</returns>
        public static string GetFlexView3dDuplicateName(MessageViewModel messageData, View3D toCopy)
        {
            // Revit picks the name of a duplicated view itself; the duplicate is made, its name
            // read, and the transaction rolled back, so the caller learns that name while the
            // document is left unchanged.
            using (var t = new Transaction(messageData.ActiveDocument, "Flex Duplicate View"))
            {
                t.Start();
                var id = toCopy.Duplicate(ViewDuplicateOption.Duplicate);
                var resultView = messageData.ActiveDocument.GetElement(id) as View3D;
                var name = resultView.Name;
                t.RollBack();
                return name;
            }
        }

        /// <summary>
        /// Creates a new view as a duplicate from the original
        /// </summary>
        /// <param name="messageData"></param>
        /// <param name="toCopy"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static View3D DuplicateFlexView3D(MessageViewModel messageData, View3D toCopy, string newName)
        {
            // Returns null without opening a transaction when toCopy is null or Revit reports it
            // can't be duplicated; otherwise the duplicate is renamed to newName before the
            // commit.
            if (toCopy != null && toCopy.CanViewBeDuplicated(ViewDuplicateOption.Duplicate))
                using (var t = new Transaction(messageData.ActiveDocument, "Flex Duplicate View"))
                {
                    t.Start();
                    var id = toCopy.Duplicate(ViewDuplicateOption.Duplicate);
                    var resultView = messageData.ActiveDocument.GetElement(id) as View3D;
                    resultView.Name = newName;
                    t.Commit();

                    return resultView;
                }
            return null;
        }

        /// <summary>
        /// Gets a list of all links (only rvt ones) added to this current view
        /// </summary>
        public static IEnumerable<string> GetRvtLinksInView(MessageViewModel messageData)
        {
            // The collector is scoped to the content view, so only link instances present in that
            // view are found; element types are excluded so each placed link yields its instance
            // name, and repeated names stay in the result.
            var collector = new FilteredElementCollector(messageData.ActiveDocument, messageData.ContentView3d.ElementId);
            collector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_RvtLinks);

            return from Element em in collector select em.Name;
        }

        /// <summary>
        /// Gets the printable views that are not view templates
        /// </summary>
        /// <param name="document"></param>
        /// <param name="sheetsOnly">Return sheets only, otherwise any views/sheets that are printable</param>
        /// <returns></returns>
        public static IEnumerable<View> GetPrintableViews(Document document, bool sheetsOnly = false)
        {
            // A null document gives an empty sequence rather than an exception.
            if (document == null)
                return Enumerable.Empty<View3D>();
            // Keeps views Revit can print that are not view templates; with sheetsOnly set, only
            // ViewSheet instances pass.
            return new FilteredElementCollector(document)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(x =>
                    x.CanBePrinted
                    && !x.IsTemplate
                    && (!sheetsOnly || x is ViewSheet));
        }

        public static IEnumerable<ViewSchedule> GetPrintableSchedules(Document document)
        {
            // Keeps schedules that can be placed for printing on their own: embedded, internal
            // keynote, title-block revision, template and assembly schedules are dropped, as are
            // the kinds rejected by IsExcludedScheduleType.
            return document.Get<ViewSchedule>().Where(s =>
                !s.Definition.IsEmbedded // embedded schedule views are not printable directly
                && !s.IsInternalKeynoteSchedule
                && !s.IsTitleblockRevisionSchedule
                && !IsExcludedScheduleType(s)
                && !s.IsTemplate
                && !s.IsAssemblyView);


        }
        /// <summary>
        /// Returns true for material takeoffs and for schedules whose category is sheets,
        /// multi-category, keynote tags or views; every other schedule is kept.
        /// </summary>
        private static bool IsExcludedScheduleType(ViewSchedule schedule)
        {
            if (schedule.Definition.IsMaterialTakeoff)
                return true;

            var id = schedule.Definition.CategoryId;
            // Enum.IsDefined guards the cast: a category id that is not one of the BuiltInCategory
            // values is not matched by the switch, and the schedule is kept.
            if (id != ElementId.InvalidElementId && Enum.IsDefined(typeof(BuiltInCategory), id.IntegerValue))
            {
                var category = (BuiltInCategory)id.IntegerValue;
                switch (category)
                {
                    case BuiltInCategory.OST_Sheets:
                    case BuiltInCategory.OST_MultiCategory:
                    case BuiltInCategory.OST_KeynoteTags:
                    case BuiltInCategory.OST_Views:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets all the 3d views that are of teh Flex View Template
        /// </summary>
        public static IEnumerable<View3D> GetFlex3DViews(Document document)
        {
            if (document == null)
                return Enumerable.Empty<View3D>();
            var coll = new FilteredElementCollector(document)
                .OfClass(typeof(View3D))
                .Cast<View3D>();
            return coll.Where(x => !x.IsTemplate && document.GetElement(x.GetTypeId())?.Name == FlexViewTypeName);
        }

        /// <summary>
        /// Gets all 3d views that are not view templates
        /// </summary>
        public static IEnumerable<View3D> Get3DViews(Document document)
        {
            if (document == null)
                return Enumerable.Empty<View3D>();
            var coll = new FilteredElementCollector(document)
                .OfClass(typeof(View3D))
                .Cast<View3D>();
            return coll.Where(x => !x.IsTemplate);
        }

        /// <summary>
        /// Returns a view based on the view id or the first available view
        /// </summary>
        /// <param name="document">Project document</param>
        /// <param name="viewId">The view Id if any</param>
        public static View3D GetFlex3DView(Document document, string viewId = null)
        {
            if (document == null)
                return null;

            if (string.IsNullOrWhiteSpace(viewId))
                return GetFlex3DViews(document).FirstOrDefault();

            return GetFlex3DViews(document).Where(v => v.UniqueId == viewId).FirstOrDefault();
        }


        public static void SaveFlexSettings(Document activeDocument, FlexSettings settings)
        {
            using (var t = new Transaction(activeDocument, "Flex Save Settings"))
            {
                t.Start();
                settings.Save(activeDocument);
                t.Commit();
            }
        }
        /// <summary>
        /// Builds a Schedule model holding the schedule name, one column per field in the
        /// schedule's visible field order, and the number of body rows.
        /// </summary>
        public static Schedule GetScheduleDefinition(ViewSchedule schedule, Document doc)
        {
            var schd = new Schedule();
            
            var def = schedule.Definition;
            schd.ScheduleName = schedule.Name;
            
            // get columns 
            schd.Columns = new List<ScheduleColumn>();
            foreach (var id in def.GetFieldOrder())
            {
                var fl = def.GetField(id);
                var col = CreateScheduleColumnFrom(fl, doc);
                schd.Columns.Add(col);
            }
            // get the amount of rows
            var body = schedule.GetTableData().GetSectionData(SectionType.Body);
            // The body section is refreshed before NumberOfRows is read so the count reflects the
            // current data; rows of the header section are not included.
            body.RefreshData();
            schd.NumberOfRows = body.NumberOfRows;
            
            
            return schd;
        }

        /// <summary>
        /// Copies the heading text and maps Revit's orientation and alignment enums onto the column
        /// model; any value outside the listed cases leaves the column's default.
        /// </summary>
        private static ScheduleColumn CreateScheduleColumnFrom(ScheduleField field, Document doc)
        {
            var col = new ScheduleColumn();
            col.ColumnName = field.ColumnHeading;
            
            switch (field.HeadingOrientation)
            {
                case ScheduleHeadingOrientation.Horizontal:
                    col.HeadingOrientation = ScheduleColumnHeadingOrientation.Horizontal;
                    break;
                case ScheduleHeadingOrientation.Up:
                    col.HeadingOrientation = ScheduleColumnHeadingOrientation.Vertical;
                    break;
                
            }

            switch (field.HorizontalAlignment)
            {
                case ScheduleHorizontalAlignment.Left:
                    col.HorizontalAlignment = ScheduleColumnHorizontalAlignment.Left;
                    break;
                case ScheduleHorizontalAlignment.Center:
                    col.HorizontalAlignment = ScheduleColumnHorizontalAlignment.Center;
                    break;
                case ScheduleHorizontalAlignment.Right:
                    col.HorizontalAlignment = ScheduleColumnHorizontalAlignment.Right;
                    break;
            }
            return col;
        }

    

        /// <summary>
        /// Creates an image with the name UniqueId from given view id.
        /// </summary>
        /// <param name="viewMetaData">The view we want to export</param>
        public static FlexViewMetaData ExportToImage(Document doc, FlexViewMetaData viewMetaData)
        {
            // Images go to the folder named by the user-level TMP environment variable.
            string exportRoot = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User);
            // A random base name keeps concurrent or repeated exports from colliding and is the
            // prefix used later to find the written file.
            string randomNamePart = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            string exportFilePath = Path.Combine(exportRoot, randomNamePart);
            IList<ElementId> sheetsToExport = new List<ElementId>();

            // add the item to export
            bool is3dView;
            // A UniqueId that no longer resolves gives a null element, so elem.Id throws; that and
            // any other lookup failure is rethrown with the view name attached.
            try
            {
                var elem = doc.GetElement(viewMetaData.UniqueId);
                sheetsToExport.Add(elem.Id);
                is3dView = elem is View3D;
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to get sheet element {viewMetaData.ViewName}", e);
            }
            // 3D views are fitted to the page, while sheets and other views are exported at 100
            // percent zoom; both are written as 150 DPI PNG images.
            var imOptions = new ImageExportOptions
            {
                FilePath = exportFilePath,
                ZoomType = is3dView ? ZoomFitType.FitToPage : ZoomFitType.Zoom,
                HLRandWFViewsFileType = ImageFileType.PNG,
                ImageResolution = ImageResolution.DPI_150,
                ShadowViewsFileType = ImageFileType.PNG,
                ShouldCreateWebSite = false,
                Zoom = 100,
                PixelSize = 1024,
                ExportRange = ExportRange.SetOfViews
            };
            
            // The options object is disposed once the export call has finished with it.
            using (imOptions)
            {
                imOptions.SetViewsAndSheets(sheetsToExport);

                if (ImageExportOptions.IsValidFileName(exportFilePath))
                {
                    try
                    {
                        // Only the one view or sheet in sheetsToExport is exported, as ExportRange
                        // is SetOfViews.
                        doc.ExportImage(imOptions);
                    }
                    catch (InternalException)
                    {
                        // there is an InternalException "Failed to load sheet: 1F:"
                        // when exporrt sheet with viewports with no views
                        // we are skipping those viewports
                    }
                    catch (Exception e)
                    {
                        throw new FlexRevitException($"Failed to export sheet {viewMetaData.ViewName}", e);
                    }
                }
                else
                    throw new FlexRevitException("Invalid export file name " + exportFilePath);
            }


            // get the disk info to pick the file up
            var dirInfo = new DirectoryInfo(exportRoot);
            // The name of the written image need not equal the requested path, so the file is
            // found by its random prefix with a wildcard and the first match is taken; no match is
            // an error.
            var info = dirInfo.EnumerateFiles(randomNamePart + "*.png").FirstOrDefault();
            if (info == null)
                throw new FlexRevitException("Failed to find exported image of the view: " + viewMetaData.ViewName);

            // read the file and create a bitmap source with specific desired width
            // we also dispose the stream source so to keep the original file loose
            byte[] imageSource;
            // DecodePixelWidth set alone keeps the aspect ratio, so a 1024 by 768 PNG decodes to
            // 600 by 450 before it is re-encoded as JPEG.
            using (var stream = File.OpenRead(info.FullName))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.DecodePixelWidth = 600;
                bitmap.EndInit();

                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var memStream = new MemoryStream())
                {
                    encoder.Save(memStream);
                    imageSource = memStream.ToArray();
                }
            }

            // Returns a new metadata object: ExportedPath points to the full PNG left in the temp
            // folder, and Thumb holds the smaller JPEG as base64; the input object is not changed.
            return new FlexViewMetaData
            {
                ExportedPath = info.FullName,
                UniqueId = viewMetaData.UniqueId,
                ViewName = viewMetaData.ViewName,
                ViewType = viewMetaData.ViewType,
                Thumb = Convert.ToBase64String(imageSource)
            };
        }
        /// <summary>
        /// The transaction is only started when the UniqueId resolves to an element, so an unknown
        /// id does nothing and raises no error.
        /// </summary>
        internal static void DeleteTemplate(Document doc, string uniqueId)
        {
            using (var t = new Transaction(doc, "Flex Delete Template"))
            {
                Element elem = doc.GetElement(uniqueId);
                if (elem != null)
                {
                    t.Start();
                    doc.Delete(elem.Id);
                    t.Commit();
                }
            }
        }
        
        /// <summary>
        /// Renames the active template and returns its information
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="uniqueId"></param>
        /// <param name="newName"></param>
        /// <returns>The model for further updates</returns>
        internal static FlexViewMetaData RenameTemplate(Document doc, string uniqueId, string newName)
        {
            // Returns null, with no transaction started, when the id does not resolve to a View3D;
            // otherwise the renamed view's metadata.
            using (var t = new Transaction(doc, "Flex Rename Template"))
            {
                var defaultView = doc.GetElement(uniqueId) as View3D;
                if (defaultView != null)
                {
                    t.Start();
                    defaultView.Name = newName;
                    t.Commit();
                    return new FlexViewMetaData(defaultView);
                }

                return null;
            }
        }

        /// <summary>
        /// Exports the ifc model to a temporary folder and returns the path to the file
        /// </summary>
        public static IEnumerable<LinkedExportWithTransform> ExportIfcModel(MessageViewModel modelView, FlexProgressDialog flexProgressDlg)
        {
            // The host model's export is added first; ProcessIfcModel relies on that order when it
            // skips the first entry as the host.
            var toReturn = new List<LinkedExportWithTransform>();

            var document = modelView.ActiveDocument;
            if (document == null)
                throw new Exception("Failed to find active document");

            var config = ExporterUtils.GetConfiguration();
            var modelFileName = !string.IsNullOrEmpty(document.PathName) ? Path.GetFileNameWithoutExtension(document.PathName) : Guid.NewGuid().ToString();

            string fullPath = String.Empty;
            string exportRoot = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User);
            // The name joins a random part and the content view name, then takes an .ifc
            // extension, e.g. "k3j2x1a0-Level 1" becomes "k3j2x1a0-Level 1.ifc"; a dot in the view
            // name is treated as an extension and replaced.
            string ifcFileName = Path.ChangeExtension(Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) +"-"+ modelView.ContentView3d.ViewName, "ifc");
            try
            {
                fullPath = Path.Combine(exportRoot, ifcFileName);
            } catch (IOException ioe)
            {
                throw new Exception("Failed to create ifc temporary export file. " + fullPath, ioe);
            }

            try
            {
                var ifcoptions = new IFCExportOptions();

                // pickup the 3d export view 
                var view = document.GetElement(modelView.ContentView3d.UniqueId) as View3D;
                if (view == null)
                    throw new FlexRevitException("Default 3D view not found");
                config.UpdateOptions(ifcoptions, view.Id);

                // Document.Export reports failure by returning false, which is turned into an
                // exception here.
                if (!document.Export(exportRoot, ifcFileName, ifcoptions))
                    throw new Exception("Revit Model Export Failure");

             

                // The host file needs no repositioning, so it carries the identity transform.
                toReturn.Add(new LinkedExportWithTransform { Path = fullPath, Transform = Transform.Identity });

                // Links are exported only when the configuration asks for it, and they reuse the
                // same IFC options as the host.
                if (config.ExportLinkedFiles)
                    ExportLinks(flexProgressDlg,toReturn, document, ifcoptions);
                return toReturn;
            }
            catch (Exception ex)
            {
                // Any failure, including the FlexRevitException for a missing view, is wrapped in
                // one generic export exception.
                throw new Exception("Failed to export 3D Content", ex);
            }
        }
        /// <summary>
        /// Builds a map from each link instance to a suffix string taken from its
        /// RVT_LINK_INSTANCE_GUID parameter, then sets the ExportingLinks option, reports progress,
        /// and hands the map to ExportLinkedDocuments.
        /// </summary>
        private static void ExportLinks(FlexProgressDialog flexProgressDlg,List<LinkedExportWithTransform> exportedPaths, Document document, IFCExportOptions ifcOptions)
        {
            // Instances without a string GUID parameter never enter the map, and
            // ExportLinkedDocuments skips instances that are not in it.
            var linksGUIDsCache = new Dictionary<ElementId,string>();
            var collector = new FilteredElementCollector(document); //linked models are not element types
            collector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_RvtLinks);
            foreach (ElementId elementId in collector.ToElementIds())
            {
                Element element = document.GetElement(elementId);

                if (element != null)
                {
                    Parameter param = element.get_Parameter(BuiltInParameter.RVT_LINK_INSTANCE_GUID);
                    if (param != null && param.HasValue && param.StorageType == StorageType.String)
                    {
                        string guid = param.AsString();
                        string guidLower = guid.ToLower();

                        // Each cached value starting with this GUID, compared in lower case, adds
                        // one "-", so repeated GUIDs stay distinct: the first "abc" is stored as
                        // "abc", the next as "abc-", the third as "abc--".
                        foreach (KeyValuePair<ElementId, string> item in linksGUIDsCache)
                        {
                            if (item.Value.ToLower().IndexOf(guidLower) == 0)
                                guid += "-";
                        }

                        linksGUIDsCache.Add(element.Id, guid);
                    }
                }
            }
           // ExportingLinks is switched on only for the duration of the linked export and set back
           // to false afterwards, since the same options object is shared with the host export.
           ifcOptions.AddOption("ExportingLinks", true.ToString());
            // The progress dialog is updated through its Dispatcher, as its properties belong to
            // the UI thread.
            flexProgressDlg.Dispatcher.Invoke(()=> flexProgressDlg.PanelSubMessage = "Exporting Links "+ document.Title);
            flexProgressDlg.MessageLogger.Information("Exporting Links {linkedModels}",document.Title);
            ExportLinkedDocuments(document, exportedPaths, linksGUIDsCache, ifcOptions);
            ifcOptions.AddOption("ExportingLinks", false.ToString());
        }
    
        /// <summary>
        /// Groups link instances by the file they come from, opens a temporary copy of each file,
        /// and exports it once with options that list the transform and output name of every usable
        /// instance; each output is also appended to fileNames. fileNames must already hold the
        /// host export as its first entry.
        /// </summary>
        public static void ExportLinkedDocuments(Document document, List<LinkedExportWithTransform> fileNames, Dictionary<ElementId, string> linksGUIDsCache, IFCExportOptions exportOptions)
        {
            // The host IFC path supplies the extension and the prefix for link names, e.g.
            // "C:\Temp\ab12-View.ifc" gives ".ifc" and "C:\Temp\ab12-View"; a path with no dot
            // after its first character ends the method with nothing exported.
            string revitFilePath = fileNames[0].Path;
            
            int lastDotIndex = revitFilePath.LastIndexOf('.');
            if (lastDotIndex <= 0)
                return;
            string ifcExtension = revitFilePath.Substring(lastDotIndex);
                       revitFilePath = revitFilePath.Substring(0, lastDotIndex);
            FilteredElementCollector collector = new FilteredElementCollector(document);
            ElementFilter classFilter = new ElementClassFilter(typeof(RevitLinkInstance));
            List<RevitLinkInstance> links = collector.WherePasses(classFilter).Cast<RevitLinkInstance>().ToList();

            // Frequency is keyed by the bare base name so that links from different folders
            // sharing a name can be told apart later; instances are grouped by the full source
            // name, which is also the file that gets copied.
            IDictionary<string, int> fileNameToFrequency = new Dictionary<string, int>();
            IDictionary<string, List<RevitLinkInstance>> fileNameToInstance = new Dictionary<string, List<RevitLinkInstance>>();
            // A link that throws while it is read is skipped; the others are still read.
            foreach (RevitLinkInstance linkInstance in links)
            {
                try
                {
                    // Precondition: instance is not null and its GUID is in the map.
                    if (linkInstance != null && linksGUIDsCache.Keys.Contains(linkInstance.Id))
                    {
                        // Unloaded links have no linked document and are not grouped, so they are
                        // left out of every export.
                        Document linkedDoc = linkInstance.GetLinkDocument();
                        if (linkedDoc != null)
                        {
                            string fileName = "";
                            // When the linked project has a string parameter named "Original IFC
                            // File Name", its value is taken as the source file; otherwise the
                            // linked document's own path is used.
                            Parameter parameter = linkedDoc.ProjectInformation.LookupParameter("Original IFC File Name");
                            if (parameter != null && parameter.StorageType == StorageType.String)
                            {
                                fileName = parameter.AsString();
                            }
                            else
                            {
                                fileName = linkedDoc.PathName;
                            }
                            string trimmedName = "";
                            // The base name is the text after the last backslash with its
                            // extension removed, e.g. "C:\Models\Site.rvt" gives "Site"; with no
                            // backslash after the first character, the link's title is used
                            // instead.
                            lastDotIndex = fileName.LastIndexOf("\\");
                            if (lastDotIndex > 0)
                                trimmedName = fileName.Substring(lastDotIndex + 1);
                            else
                                trimmedName = linkedDoc.Title;

                            lastDotIndex = trimmedName.LastIndexOf('.');
                            if (lastDotIndex > 0)
                                trimmedName = trimmedName.Substring(0, lastDotIndex);
                            if (!fileNameToFrequency.Keys.Contains(trimmedName))
                                fileNameToFrequency.Add(trimmedName, 0);
                            fileNameToFrequency[trimmedName]++;
                            if (!fileNameToInstance.Keys.Contains(fileName))
                                fileNameToInstance.Add(fileName, new List<RevitLinkInstance>());
                            fileNameToInstance[fileName].Add(linkInstance);

                        }
                    }
                }
                catch { }
            }

            IList<string> conversionErrors = new List<string>();
            IList<string> fileOpeningErrors = new List<string>();

            IList<ElementId> wrongFileInstanceIds = new List<ElementId>();
            IList<ElementId> nonConformalInstances = new List<ElementId>();
            IList<ElementId> nonUniformScaleInstances = new List<ElementId>();
            IList<ElementId> reflectingInstances = new List<ElementId>();

            foreach (string fileName in fileNameToInstance.Keys)
            {
                // The copy goes to the system temp folder with " - Copy" put before the extension,
                // e.g. "C:\Models\Site.rvt" becomes "<temp>Site - Copy.rvt"; a name without a dot
                // gets the suffix at its end.
                string tempFile = Path.GetTempPath();
                int lastIndex = fileName.LastIndexOf("\\");
                if (lastIndex > 0)
                    tempFile += fileName.Substring(lastIndex + 1);
                else
                    tempFile += fileName;

                lastIndex = tempFile.LastIndexOf('.');
                if (lastIndex <= 0)
                    lastIndex = tempFile.Length;
                tempFile = tempFile.Insert(lastIndex, " - Copy");

                int extraCopyIndex = 1;
                string firstTempFile = tempFile;
                // While the copy name is taken, a counter from 2 up is put in front of " - Copy",
                // giving "Site(2) - Copy.rvt", then "Site(3) - Copy.rvt", and so on.
                while (File.Exists(tempFile))
                {
                    tempFile = firstTempFile.Insert(lastIndex, "(" + (++extraCopyIndex).ToString() + ")");
                }

                try
                {
                    // Copy errors are swallowed here; the existence check below is what decides
                    // whether this file is counted as a conversion error and skipped.
                    File.Copy(fileName, tempFile);
                }
                catch { }

                if (!File.Exists(tempFile))
                {
                    conversionErrors.Add(fileName);
                    continue;
                }

                Document newDocument = null;
                try
                {
                    // Files ending in .ifc, .ifcxml or .ifczip, in any letter case, are opened
                    // with OpenIFCDocument; all others are opened as Revit files.
                    if ((fileName.Length >= 4 && (fileName.Substring(fileName.Length - 4).ToLower() == ".ifc")) ||
                       (fileName.Length >= 7 && (fileName.Substring(fileName.Length - 7).ToLower() == ".ifcxml")) ||
                       (fileName.Length >= 7 && (fileName.Substring(fileName.Length - 7).ToLower() == ".ifczip")))
                    {
                        newDocument = document.Application.OpenIFCDocument(tempFile);
                    }
                    else
                    {
                        newDocument = document.Application.OpenDocumentFile(tempFile);
                    }
                }
                catch (Exception ex)
                {
                    // An open failure is logged and treated like a null result, so the file is
                    // recorded in fileOpeningErrors, its temp copy is deleted and the next file is
                    // tried.
                    Serilog.Log.ForContext(typeof(RevitService)).Warning(ex, "Failed to open linked model {fileName}", fileName);
                    newDocument = null;
                }
                if (newDocument == null)
                {
                    fileOpeningErrors.Add(fileName);
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch { }
                    continue;
                }

                // Revit stores lengths internally in feet; this is the factor from one internal
                // unit to the copied model's display length unit, e.g. 304.8 when the display unit
                // is millimetres.
                DisplayUnitType presentDUType = newDocument.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
                double internalToDisplay = UnitUtils.ConvertFromInternalUnits(1.0, presentDUType);

                IList<RevitLinkInstance> linkInstances = fileNameToInstance[fileName];

                IList<string> fileNameList = new List<string>();
                IList<string> transformsList = new List<string>();
                // An instance is exported only if its link is loaded and its transform is
                // conformal, not mirrored, and has a determinant of about 1, meaning no scaling;
                // each rejection is recorded in its own list and the instance skipped.
                foreach (RevitLinkInstance instance in linkInstances)
                {
                    if (instance != null)
                    {
                        Document linkedDocument = instance.GetLinkDocument();

                        if (linkedDocument == null)
                        {
                            wrongFileInstanceIds.Add(instance.Id);
                            continue;
                        }

                        Transform linkTransform = instance.GetTransform();
                        if (!linkTransform.IsConformal)
                        {
                            nonConformalInstances.Add(instance.Id);
                            continue;
                        }

                        if (linkTransform.HasReflection)
                        {
                            reflectingInstances.Add(instance.Id);
                            continue;
                        }

                        if (!IsAlmostEqual(linkTransform.Determinant, 1.0))
                        {
                            nonUniformScaleInstances.Add(instance.Id);
                            continue;
                        }

                        // The output base name is derived in the same way as trimmedName above, so
                        // it matches a key of fileNameToFrequency.
                        string exportFileName = "";
                        lastIndex = fileName.LastIndexOf("\\");
                        if (lastIndex > 0)
                            exportFileName = fileName.Substring(lastIndex + 1);
                        else
                            exportFileName = linkedDocument.Title;

                        lastIndex = exportFileName.LastIndexOf('.');
                        if (lastIndex > 0)
                            exportFileName = exportFileName.Substring(0, lastIndex);

                        // IFC-sourced links are named after the host export folder plus base name
                        // plus the GUID suffix, e.g. "C:\Temp\" + "Site" + "-" + the suffix from
                        // the GUID map.
                        if ((fileName.Length >= 4 && (fileName.Substring(fileName.Length - 4).ToLower() == ".ifc")) ||
                        (fileName.Length >= 7 && (fileName.Substring(fileName.Length - 7).ToLower() == ".ifcxml")) ||
                        (fileName.Length >= 7 && (fileName.Substring(fileName.Length - 7).ToLower() == ".ifczip")))
                        {
                                var pathText = revitFilePath;
                            lastIndex = pathText.LastIndexOf("\\");
                            if (lastIndex > 0)
                                pathText = pathText.Substring(0, lastIndex + 1);
                            else
                                pathText = "";

                            exportFileName = pathText + exportFileName + "-";
                            exportFileName += linksGUIDsCache[instance.Id];
                        }
                        else
                        {
                            // Revit-sourced links are named host path plus "-" plus base name,
                            // e.g. "C:\Temp\ab12-View-Site"; the GUID suffix is added only when
                            // more than one grouped instance shares the base name.
                            bool hasDuplicatesForFileName = fileNameToFrequency[exportFileName] > 1;
                            exportFileName = revitFilePath + "-" + exportFileName;
                            if (hasDuplicatesForFileName)
                            {
                                exportFileName += "-";
                                exportFileName += linksGUIDsCache[instance.Id];
                            }

                        }
                        exportFileName += ifcExtension;

                        fileNameList.Add(exportFileName);
                        // The origin is rescaled to the copied model's display units, e.g. 10 feet
                        // becomes 3048 in a millimetre model; the scaled transform is used both in
                        // the option string and in the returned list.
                        linkTransform.Origin *= internalToDisplay;
                        string rotationsString = SerializeTransform(linkTransform);
                        transformsList.Add(rotationsString);
                        fileNames.Add(new LinkedExportWithTransform { Transform = linkTransform, Path = exportFileName });
                    }
                }

                // Export runs inside a transaction that is always rolled back, so whatever the
                // export changes in the copy is discarded; failures are kept after the rollback
                // rather than cleared.
                using (Transaction transaction = new Transaction(newDocument, "Export IFC Link"))
                {
                    transaction.Start();

                    FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
                    failureHandlingOptions.SetClearAfterRollback(false);
                    transaction.SetFailureHandlingOptions(failureHandlingOptions);

                    try
                    {
                        int exportedLinkInstancesCount = fileNameList.Count;
                        // Options are numbered from the second instance on: the first instance
                        // uses ExportLinkInstanceTransform, the second
                        // ExportLinkInstanceTransform2 and ExportLinkInstanceFileName2, and so on;
                        // the first instance's file name is given by the Export call itself.
                        exportOptions.AddOption("NumberOfExportedLinkInstances", exportedLinkInstancesCount.ToString());

                        for (int ii = 0; ii < exportedLinkInstancesCount; ii++)
                        {
                            string transformOptionName = (ii == 0) ? "ExportLinkInstanceTransform" : "ExportLinkInstanceTransform" + (ii + 1).ToString();
                            exportOptions.AddOption(transformOptionName, transformsList[ii]);
                            if (ii != 0)
                            {
                                transformOptionName = "ExportLinkInstanceFileName" + (ii + 1).ToString();
                                exportOptions.AddOption(transformOptionName, fileNameList[ii]);
                            }
                        }
                        // A file whose instances were all skipped has nothing to export.
                        if (exportedLinkInstancesCount > 0)
                        {
                            // The first usable instance's name sets the folder and file of the
                            // single Export call.
                            var destFolder = Path.GetDirectoryName(fileNameList[0]);
                            var destFile = Path.GetFileName(fileNameList[0]);
                            newDocument.Export(destFolder, destFile, exportOptions);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The copy is closed and deleted before the failure goes on.
                        transaction.RollBack();
                        // On failure the copy is closed without saving and its temp file deleted
                        // before the wrapped exception ends the whole method, so later files are
                        // not exported.
                        newDocument.Close(false);
                        try
                        {
                            File.Delete(tempFile);
                        }
                        catch { }
                        throw new Exception("Failed to convert linked model " + fileName, ex);
                    }
                    // On success the copy is also rolled back and closed without saving, leaving
                    // the source file untouched.
                    transaction.RollBack();
                    newDocument.Close(false);
                }

                // The temp copy is removed once the file is done; a failed delete is ignored.
                try
                {
                    File.Delete(tempFile);
                }
                catch { }
            }
        }
        /// <summary>
        /// Relative comparison: the allowed difference is 1e-9 times the sum of both magnitudes,
        /// and two values that are both nearly zero count as equal; e.g. 1.0 and 1.0000000005
        /// differ by 5e-10, within 2e-9, so they are equal.
        /// </summary>
        public static bool IsAlmostEqual(double d1, double d2)
        {
            double epsilon = Math.Abs(d1) + Math.Abs(d2);
            return epsilon < 1e-9 || (Math.Abs(d1 - d2) <= (epsilon * 1e-9));
        }

        public static string SerializeXYZ(XYZ value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Produces "origin;basisX;basisY;basisZ;" with each part in XYZ's own ToString format and
        /// a trailing semicolon after the last one.
        /// </summary>
        public static string SerializeTransform(Transform tr)
        {
            string serialization = string.Empty;
            serialization += SerializeXYZ(tr.Origin) + ";";
            serialization += SerializeXYZ(tr.BasisX) + ";";
            serialization += SerializeXYZ(tr.BasisY) + ";";
            serialization += SerializeXYZ(tr.BasisZ) + ";";
            return serialization;
        }

        /// <summary>
        /// Opens the host IFC named by the first exported path, adds the selected schedules to it
        /// and then repositions each linked IFC whose transform is not the identity. Returns true
        /// when all of this succeeds; any failure is logged and rethrown as FlexRevitException.
        /// </summary>
        public static bool ProcessIfcModel(MessageViewModel mvm, FlexProgressDialog flexProgressDlg, Serilog.ILogger logger)
        {
            var document = mvm.ActiveDocument;
            // lets first update the 3dviews as they referesh the external file link if any
            // we then want to grab the export model path and update each
            // if we do this the other way round then revit complain because the bridge model is 
            // opened already by us reading it and it will already exists and changes might break it
            mvm.ContentView3d.ExportedPath = mvm.ExportedModelPaths
                .First()
                .Path;

            var modelPath = mvm.ContentView3d.ExportedPath;
            // The host file is opened with entity caching for the duration of the schedule export.
            using (var model = new FileModel(modelPath))
            using (var trans = model.BeginEntityCaching())
            {
                try
                {
                    // ElementMap is set up from this document and model before the exporters run,
                    // and is cleared in the finally block whether the work succeeds or throws.
                    ElementMap.Initialize(document, model);

                    FileModelUtils.SetUpOwnerHistory(model);

                    var exporter = new PropertiesExporter(model, document, logger.ForContext(typeof(PropertiesExporter)));
                    // Only the selected views whose ViewType string is "Schedule" are taken, each
                    // resolved to a ViewSchedule through its UniqueId.
                    foreach (var view in mvm.AllViews.SelectedViews().Where(s => s.ViewType == ViewType.Schedule.ToString()).Select(s => document.GetElement(s.UniqueId) as ViewSchedule))
                    {
                        exporter.ExportSchedule(view);
                    }

                    // now update each link with the transform
                    // the main model should be the first one on the list ready for correction
                    // so we skip it
                    foreach (var linkedTransform in mvm.ExportedModelPaths.Skip(1))
                    {
                        // Entries with the identity transform already sit in the right place, so
                        // their files are not opened.
                        if (!linkedTransform.Transform.IsIdentity)
                        {
                            using (var linkedModel = new FileModel(linkedTransform.Path))
                            using (var transaction = linkedModel.BeginTransaction(""))
                            {
                                var create = new Create(linkedModel);
                                // now only the first level placements need the transform wraaped
                                foreach (var lp in linkedModel.Instances.OfType<IIfcLocalPlacement>().Where(lp => lp.PlacementRelTo == null).ToList())
                                {
                                    // The placements are collected into a list before the loop, so
                                    // the new root placements created inside it, which have no
                                    // PlacementRelTo of their own, are not wrapped again.
                                    lp.PlacementRelTo = CreateLocalPlacement(linkedTransform.Transform, create);
                                }
                                transaction.Commit();
                            }

                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Unexpected error exporting Ifc {revitModel}", document.PathName);
                    throw new FlexRevitException("Failed to export IFC document", ex);
                }
                finally
                {
                    ElementMap.Clear();
                }
            }
        }

        /// <summary>
        /// Builds a root IfcLocalPlacement from the transform: the origin becomes the location
        /// point, BasisZ the axis and BasisX the reference direction; BasisY is not written, as IFC
        /// derives the third axis from the other two.
        /// </summary>
        private static IIfcLocalPlacement CreateLocalPlacement(Transform trsf, Create creator)
        {
            var result = creator.LocalPlacement();
            var placement = creator.Axis2Placement3D();
            result.RelativePlacement = placement;

            placement.Location = creator.CartesianPoint(p =>
            {
                p.Coordinates.Add((IfcLengthMeasure)trsf.Origin.X);
                p.Coordinates.Add((IfcLengthMeasure)trsf.Origin.Y);
                p.Coordinates.Add((IfcLengthMeasure)trsf.Origin.Z);
            });

            var basisZ = creator.Direction(d => {
                d.DirectionRatios.Add((IfcReal)trsf.BasisZ.X);
                d.DirectionRatios.Add((IfcReal)trsf.BasisZ.Y);
                d.DirectionRatios.Add((IfcReal)trsf.BasisZ.Z);
            });
            var basisX = creator.Direction(d => {
                d.DirectionRatios.Add((IfcReal)trsf.BasisX.X);
                d.DirectionRatios.Add((IfcReal)trsf.BasisX.Y);
                d.DirectionRatios.Add((IfcReal)trsf.BasisX.Z);
            });
            placement.Axis = basisZ;
            placement.RefDirection = basisX;

            return result;
        }
    }
}
