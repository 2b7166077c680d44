/*
 * Turns Revit views into parts of a Flex comms message and publishes them, and also uploads
 * exported models and sheet images. UpdateConversationAsync builds the default 3D view plus one
 * part per selected sheet, 3D view, schedule or other view, then patches an existing message
 * through the comms API. Sheets go through ConvertSheet, 3D views through Convert3dView and
 * CalculateViewOrientation, and plans and sections through Convert2dView. Positions are given in
 * project coordinates from the active ProjectLocation, and directions are rotated about Z by the
 * project angle. UploadSheetAsync stores each returned blob on its item, and the update reads that
 * blob for sheet and view parts, so those uploads come first.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Flex.Desktop.Addin.Utilities;
using Flex.Desktop.Addin.ViewModels;
using Flex.Desktop.Common;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xbim.Flex.Client;
using Xbim.Flex.Comms.Client;
using File = Xbim.Flex.Comms.Client.File;
using View = Xbim.Flex.Comms.Client.View;
using Flex.Revit.Addin.Services;
using Flex.Desktop.Addin.ExternalEvents;

namespace Flex.Desktop.Addin.Services
{

    /// <summary>
    /// Keeps no mutable state; each method derives the project location and rotation from the
    /// document or view model it is given.
    /// </summary>
    public static class FlexCommsService
    {
        private const double defaultFOV = 60.0;

        /// <summary>
        /// Returns the patched message. Exceptions from the patch call are logged and rewrapped by
        /// the inner handler. Only ApiExceptions raised while building the update reach the outer
        /// handler, and any other build-time exception propagates unwrapped.
        /// </summary>
        public static async Task<Message?> UpdateConversationAsync(MessageViewModel mvm, ILogger logger)
        {
            try
            {
                // Setup the project location
                ProjectLocation projLoc = mvm.ActiveDocument.ActiveProjectLocation;
                // Project position of the internal origin; its Angle is the rotation to true
                // north, and it is used to turn every exported direction.
                var projOrigin = projLoc.GetProjectPosition(XYZ.Zero);
                // Rotation about the Z axis by the project angle. It is applied only with
                // OfVector, so the pivot point has no effect on the rotated directions.
                Transform trueNorthRotationTransform = Transform.CreateRotationAtPoint(XYZ.BasisZ, projOrigin.Angle, XYZ.Zero); 

                // Update the backend with the new message
                int messageId = mvm.MessageId;
                Document doc = mvm.ActiveDocument;
                // The view is looked up again by UniqueId so the element's current state in the
                // document is used rather than whatever the view model captured.
                View view = Convert3dView(doc.GetElement(mvm.ContentView3d.UniqueId) as View3D, mvm);

                // Default to the active view rather than a sheet
                view.Viewpoint.Snapshot = new Snapshot { Snapshot_data = mvm.ContentView3d.Thumb, Snapshot_type = Xbim.Flex.Comms.Client.Snapshot_type.Item0 };

                // Setup the message and default view
                MessageUpdate updateMessage = new MessageUpdate()
                {
                    Content = new MessageContent { },
                    Id = messageId,
                    DefaultView = view.Viewpoint,
                    TrueNorthAngle = -projOrigin.Angle * 180 / Math.PI
                };

                // The Parts list always starts with one Text part at index 0, so the first
                // attached view gets Index 1.
                updateMessage.Content.Parts = new List<MessagePart>();
                updateMessage.Content.Parts.Add(new Text());

                // Simple conversion of sheets to snapshots for the moment. We could use the and Image class but we'd have to save down the file.
                foreach (var revitView in mvm.ExportSheets.Concat(mvm.AllViews.SelectedViews().Where(v => v.ViewType == ViewType.Schedule.ToString())))
                {
                    // The 'as' cast yields null for a deleted element or a non-view element, and
                    // such an item falls through every branch below and is skipped.
                    Autodesk.Revit.DB.View elem = doc.GetElement(revitView.UniqueId) as Autodesk.Revit.DB.View;

                    // The view could have been deleted since being selected
                    if (elem is ViewSheet vs)
                    {
                        // Handle ViewSheets (Export as directly as possible)
                        var sheet = ConvertSheet(vs, revitView, mvm, projLoc, projOrigin, trueNorthRotationTransform);
                        // Reading Count before Add gives exactly the position the sheet will take
                        // in Parts.
                        revitView.Index = updateMessage.Content.Parts.Count;
                        updateMessage.Content.Parts.Add(sheet);
                    }
                    else if (elem is View3D v3d)
                    {
                        // Handle 3D perspectives

                        var meta3d = Convert3dView(v3d, mvm);
                        meta3d.ExternalReference = v3d.UniqueId;
                        meta3d.Html = v3d.Title;
                        meta3d.Viewpoint.Snapshot = new Snapshot { Snapshot_data = revitView.Thumb, Snapshot_type = Xbim.Flex.Comms.Client.Snapshot_type.Item0 };
                        // The File points at the blob stored by UploadSheetAsync; Path carries the
                        // blob Id as text.
                        meta3d.File = new File { ContentType = revitView.UploadBlob.ContentType, FileName = revitView.UploadBlob.Name, Path = revitView.UploadBlob.Id.ToString(), Provider = Constants.ProviderName };

                        revitView.Index = updateMessage.Content.Parts.Count;
                        updateMessage.Content.Parts.Add(meta3d);
                    }
                    else if (elem is ViewSchedule vsd)
                    {
                        // Handle View Schedule
                        Schedule scheduleParts = RevitService.GetScheduleDefinition(vsd, doc);
                        scheduleParts.ExternalReference = vsd.UniqueId;
                        scheduleParts.Html = vsd.Title;

                        updateMessage.Content.Parts.Add(scheduleParts);
                    }
                    else if (elem is not null)
                    {
                        // Any other view becomes an orthographic viewpoint; Convert2dView adds
                        // clipping planes and a camera point only for plans and sections.
                        var result2d = Convert2dView(projLoc, projOrigin, trueNorthRotationTransform, doc, elem);
                        result2d.Snapshot = new Snapshot { Snapshot_data = revitView.Thumb, Snapshot_type = Xbim.Flex.Comms.Client.Snapshot_type.Item0 };

                        var result = new View() { Viewpoint = result2d };
                        result.Html = elem.Title;
                        result.ExternalReference = elem.UniqueId;
                        result.File = new File { ContentType = revitView.UploadBlob.ContentType, FileName = revitView.UploadBlob.Name, Path = revitView.UploadBlob.Id.ToString(), Provider = Constants.ProviderName };
                        revitView.Index = updateMessage.Content.Parts.Count;
                        updateMessage.Content.Parts.Add(result);
                    }
                }

                // Update the message with the attachments
                try
                {
                    // ConfigureAwait(false) lets the continuation resume off the calling context,
                    // which is harmless here because nothing after the await touches Revit.
                    return await FlexService.GetCommsApi(LogInService.AccessToken).ConversationsMessages_PatchAsync(mvm.ConversationId, messageId, updateMessage).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed to publish communication");
                    // Every patch failure is rethrown as a plain Exception, so the outer
                    // ApiException handler never sees it.
                    throw new Exception("Failed to publish communication", ex);
                }
            }
            catch (Xbim.Flex.Comms.Client.ApiException e)
            {
                logger.Error(e, "Error saving flex comms message");

                throw new Exception("Error building flex message", e);
            }
        }


        /// <summary>
        /// Builds a Sheet sized from the sheet outline, with one SheetPart for each viewport that
        /// shows a model view. Part offsets are measured from the outline's Min corner, and all
        /// sizes are truncated to whole millimetres.
        /// </summary>
        private static Sheet ConvertSheet(ViewSheet view, FlexViewMetaData metaData, MessageViewModel mvm, ProjectLocation projectLocation, ProjectPosition projectPosition, Transform projectRotation)
        {
            var cropbox = view.Outline;
            var doc = view.Document;
            // Sheet size in sheet units: U is the width and V is the height.
            UV offset = cropbox.Max.Subtract(cropbox.Min);
            var sheet = new Sheet
            {
                ExternalReference = view.UniqueId,
                Html = view.Title,

                Height = (int)offset.V.ToMillimeters(),
                Width = (int)offset.U.ToMillimeters(),
                Snapshot = new Snapshot
                {
                    Snapshot_data = metaData.Thumb,
                    Snapshot_type = Xbim.Flex.Comms.Client.Snapshot_type.Item0
                },
                File = new File { ContentType = metaData.UploadBlob.ContentType, FileName = metaData.UploadBlob.Name, Path = metaData.UploadBlob.Id.ToString(), Provider = Constants.ProviderName }
            };

            sheet.Parts = new List<SheetPart>();
            var viewports = view.GetAllViewports();

            IEnumerator<ElementId> vpIds = viewports.GetEnumerator();
            while (vpIds.MoveNext())
            {
                Viewport viewport = doc.GetElement(vpIds.Current) as Viewport;
                var vpBox = viewport.GetBoxOutline();
                XYZ vpStart = vpBox.MinimumPoint;
                XYZ vpEnd = vpBox.MaximumPoint;
                // we don't want viewports overlapping the right or up edge. Widht and hight are a safety catch to guard against over-boundary
                double offsetX = Math.Min(Math.Max(vpStart.X - cropbox.Min.U, 0), offset.U);
                double offsetY = Math.Min(Math.Max(vpStart.Y - cropbox.Min.V, 0), offset.V);
                double width = Math.Min(vpEnd.X - vpStart.X, offset.U - offsetX);
                double height = Math.Min(vpEnd.Y - vpStart.Y, offset.V - offsetY);

                // The int casts truncate toward zero, so fractional millimetres are dropped.
                var sheetPart = new SheetPart()
                {
                    Height = (int)height.ToMillimeters(),
                    Width = (int)width.ToMillimeters(),
                    OffsetX = (int)offsetX.ToMillimeters(),
                    OffsetY = (int)offsetY.ToMillimeters(),
                };

                var vp = doc.GetElement(viewport.ViewId) as Autodesk.Revit.DB.View;
                // Drafting views and table views (such as schedules) are skipped. A part is added
                // only when it has a view, so Parts can hold fewer entries than there are
                // viewports.
                if (vp is not null and not ViewDrafting and not TableView)
                {
                    // Build view metadata
                    if (vp is View3D v3d)
                    {
                        // Viewports showing 3D views reuse Convert3dView; their parts get no
                        // snapshot or file of their own.
                        var meta3d = Convert3dView(v3d, mvm);
                        sheetPart.View = meta3d;
                        sheet.Parts.Add(sheetPart);
                    }
                    else
                    {
                        var meta2d = Convert2dView(projectLocation, projectPosition, projectRotation, doc, vp);
                        var result = new View() { Viewpoint = meta2d };
                        result.Html = vp.Name;
                        result.ExternalReference = vp.UniqueId;
                        sheetPart.View = result;
                        sheet.Parts.Add(sheetPart);
                    }
                }
            }
            return sheet;
        }


        /// <summary>
        /// Builds an orthographic viewpoint for a 2D view, with up and viewing directions rotated
        /// to true north. Plans and sections also get one clipping plane and a camera point; other
        /// view types get only directions and scale.
        /// </summary>
        private static Viewpoint Convert2dView(ProjectLocation projectLocation, ProjectPosition projOrigin, Transform rotationTransform, Document doc, Autodesk.Revit.DB.View view)
        {
            // Get the scaling factor from model/paper space to metric
            var cropBox = view.CropBox;
            var view2dViewpoint = new Viewpoint
            {
                Guid = view.UniqueId,
                Orthogonal_camera = new OrthogonalCamera
                {
                    Camera_up_vector = rotationTransform.OfVector(view.UpDirection).ToArray(),
                    Camera_direction = rotationTransform.OfVector(view.ViewDirection.Negate()).ToArray()
                }
            };

            SetScale(view, view2dViewpoint);

            // Offset the camera
            double cameraOffset = GetOrthographicCameraOffset(view);

            // Add in clipping planes for floor plans
            // and extend out a bit for besting fitting within the camera
            // This does not account for callout regions
            if (view is ViewPlan floorPlanView)
            {
                var viewRange = floorPlanView.GetViewRange();
                ElementId levelId = viewRange.GetLevelId(PlanViewPlane.CutPlane);
                double offset = viewRange.GetOffset(PlanViewPlane.CutPlane);
                // Get associated level for 3D position
                if (levelId.IntegerValue > 0)
                {
                    // Get the level elevation
                    double projElevation = projectLocation.GetProjectPosition(new XYZ(0, 0, 0)).Elevation;
                    Level level = doc.GetElement(levelId) as Level;
                    // Cut height is project elevation plus level elevation plus cut offset; for
                    // example 0 + 10 + 4 gives 14, which is then passed through ToMeters.
                    double planElevation = projElevation + level.ProjectElevation + offset;
                    // The clipping plane faces straight down and sits at the cut height above the
                    // origin in X and Y.
                    double[] cpDirection = new XYZ(0, 0, -1).ToArray();
                    double[] centerPoint = new XYZ(0, 0, planElevation.ToMeters()).ToArray();
                    view2dViewpoint.Clipping_planes = new[]
                    {
                               new ClippingPlane() {
                                   Direction = cpDirection,
                                   Location = centerPoint
                               }
                    };
                    var outline = view.Outline;
                    // Scaling the outline corners to model extent and taking the midpoint of their
                    // shared positions gives the plan centre.
                    UV orthoMin = outline.Min * view.Scale;
                    UV orthoMax = outline.Max * view.Scale;
                    ProjectPosition projMin = projectLocation.GetProjectPosition(new XYZ(orthoMin.U, orthoMin.V, 0));
                    ProjectPosition projMax = projectLocation.GetProjectPosition(new XYZ(orthoMax.U, orthoMax.V, 0));
                    double modelEastWest = (projMax.EastWest + projMin.EastWest) / 2;
                    double modelNorthSouth = (projMax.NorthSouth + projMin.NorthSouth) / 2;
                    // The camera sits above the cut plane by cameraOffset, which is already in
                    // metres.
                    view2dViewpoint.Orthogonal_camera.Camera_view_point = new double[] { modelEastWest.ToMeters(), modelNorthSouth.ToMeters(), centerPoint[2] + cameraOffset };
                }
            }
            else if (view is ViewSection viewSection)
            {
                ProjectLocation activeProjLocation = viewSection.Document.ActiveProjectLocation;
                var revitSectionOutline = view.Outline;
                // Centre of the section outline at model scale, expressed in the section's own 2D
                // frame.
                UV revitSectionLoc = (revitSectionOutline.Max + revitSectionOutline.Min) / 2.0 * view.Scale;
                // Builds the section's local frame: X is the right direction, Z points away from
                // the viewer, and Y is their cross product, so OfPoint maps the 2D centre into
                // model space.
                Transform revitSection = Transform.Identity;
                revitSection.Origin = viewSection.Origin;
                revitSection.BasisX = viewSection.RightDirection;
                revitSection.BasisY = viewSection.RightDirection.CrossProduct(-viewSection.ViewDirection);
                revitSection.BasisZ = -viewSection.ViewDirection;
                XYZ viewCenter = revitSection.OfPoint(new XYZ(revitSectionLoc.U, revitSectionLoc.V, 0));
                // The clipping plane faces away from the viewer and is rotated to true north like
                // the camera.
                double[] cpDirection = rotationTransform.OfVector(viewSection.ViewDirection).Negate().ToArray();
                ProjectPosition projectPosition = activeProjLocation.GetProjectPosition(viewCenter);
                double[] centerPoint = new XYZ(projectPosition.EastWest, projectPosition.NorthSouth, projectPosition.Elevation).ToMeters();

                view2dViewpoint.Clipping_planes = new[]
                {
                           new ClippingPlane() {
                               Direction = cpDirection,
                               Location = centerPoint
                           }
                };

                // The camera is moved from the section centre back toward the viewer, along the
                // rotated ViewDirection, by cameraOffset metres.
                XYZ cameraOffsetVector = rotationTransform.OfVector(viewSection.ViewDirection).Normalize().Multiply(cameraOffset);
                view2dViewpoint.Orthogonal_camera.Camera_view_point = new double[] { projectPosition.EastWest.ToMeters() + cameraOffsetVector.X, projectPosition.NorthSouth.ToMeters() + cameraOffsetVector.Y, projectPosition.Elevation.ToMeters() + cameraOffsetVector.Z };
            }

            return view2dViewpoint;
        }

        /// <summary>
        /// Distance at which a 60° field of view spans the larger side of the outline at model
        /// scale. A largest side of 10 gives 10 / (2·tan 30°) ≈ 8.66.
        /// </summary>
        private static double GetOrthographicCameraOffset(Autodesk.Revit.DB.View view)
        {
            double fieldOfView = Math.PI / 3; // 60 degree field of view

            double height = (view.Outline.Max.V - view.Outline.Min.V).ToMeters() * view.Scale;
            double width = (view.Outline.Max.U - view.Outline.Min.U).ToMeters() * view.Scale;

            double maxDimension = Math.Max(height, width);

            return maxDimension / (2.0 * Math.Tan(fieldOfView / 2.0)); // Return the offset
        }

        /// <summary>
        /// Immutable carrier for camera vectors, position and field of view; the default value has
        /// null arrays and a zero FOV.
        /// </summary>
        private struct ViewOrientation(double[] direction, double[] heading, double[] position, double fov)
        {
            public readonly double[] Direction { get; } = direction;

            public readonly double[] Heading { get; } = heading;

            public readonly double[] Position { get; } = position;

            public readonly double FOV { get; } = fov;
        }

        /// <summary>
        /// A null view returns the default orientation, so every array in the result is null.
        /// </summary>
        private static ViewOrientation CalculateViewOrientation(View3D? view, MessageViewModel data)
        {
            if (view is null)
            {
                return default;
            }

            ProjectLocation projLoc = view.Document.ActiveProjectLocation;
            ProjectPosition projOrigin = projLoc.GetProjectPosition(XYZ.Zero);
            Transform rotationTransform = Transform.CreateRotationAtPoint(XYZ.BasisZ, projOrigin.Angle, XYZ.Zero);

            ViewOrientation3D orientation = view.GetOrientation();

            // We want the heading orientated in Z and the direction that the view is directing to
            // https://help.autodesk.com/view/RVT/2018/ENU/?guid=Revit_API_Revit_API_Developers_Guide_Revit_Geometric_Elements_Views_Orientation_of_Perspective_Views_html
            if (view.IsPerspective)
            {
                // For a perspective view, FovDirCache must hold an entry under the view's
                // UniqueId; indexing a missing key throws.
                var fovAndDir = data.FovDirCache[view.UniqueId];

                // Normally you'd want to project the rotation of the view direction onto the XY plane. Revit appears to update
                // the fovAndDir.ViewDirection to the value coming out of orientation's ForwardDirection so the rotations are calculated to be correct.
                var viewDir = fovAndDir.ViewDirection;
                var direction = rotationTransform.OfVector(viewDir).Normalize().ToArray();

                // Z × viewDir is a horizontal vector, and viewDir × that vector is the up vector,
                // perpendicular to viewDir and in its vertical plane. For viewDir (1,0,0) the
                // first step gives (0,1,0) and the second gives (0,0,1).
                var headingDir = new XYZ(0, 0, 1).CrossProduct(viewDir);
                var headingPos = viewDir.CrossProduct(headingDir).Normalize();

                var heading = rotationTransform.OfVector(headingPos).Normalize().ToArray();
                // The eye position is converted to project coordinates and then to metres.
                var position = projLoc.GetProjectPosition(orientation.EyePosition).ToMeters();

                return new ViewOrientation(direction, heading, position, fovAndDir.FieldOfView);
            }
            else
            {
                var forwardDir = orientation.ForwardDirection;
                forwardDir = rotationTransform.OfVector(forwardDir);
                var forwardDirArray = forwardDir.Normalize().ToArray();

                var upDir = orientation.UpDirection;
                upDir = rotationTransform.OfVector(upDir);
                var upDirArray = upDir.Normalize().ToArray();

                // For orthogonal cameras, position setting should be ignored
                // Instead, we compute the point from the center of the view outline
                var outline = view.Outline;
                // Outline centre at model scale, taken through the crop box transform into model
                // space as the orthographic target point.
                UV outlineCenter = (outline.Min + outline.Max) / 2.0 * view.Scale;
                XYZ centerPoint = new XYZ(outlineCenter.U, outlineCenter.V, 0);
                XYZ cameraViewPoint = view.CropBox.Transform.OfPoint(centerPoint);

                var positionArray = projLoc.GetProjectPosition(cameraViewPoint).ToMeters();

                // Offset the camera
                double cameraOffset = GetOrthographicCameraOffset(view);
                // Move the point back along the forward direction
                XYZ offsetVector = forwardDir.Negate().Normalize() * cameraOffset;
                var shiftedPosition = new[]
                {
                      positionArray[0] + offsetVector[0],
                      positionArray[1] + offsetVector[1],
                      positionArray[2] + offsetVector[2]
                };
                // An orthographic orientation carries a FOV of 0.
                return new ViewOrientation(forwardDirArray, upDirArray, shiftedPosition, 0);
            }
        }

        /// <summary>
        /// Sets View_to_world_scale to 1/Scale and scales the outline size by Scale. For example, a
        /// scale of 100 with an outline width of 0.5 gives a ratio of 0.01 and a width of 50.
        /// </summary>
        private static void SetScale(Autodesk.Revit.DB.View view, Viewpoint view2dViewpoint)
        {
            var bbox = view.Outline;
            var width = (bbox.Max.U - bbox.Min.U).ToMeters();
            var height = (bbox.Max.V - bbox.Min.V).ToMeters();

            view2dViewpoint.Orthogonal_camera.View_to_world_scale = 1.0 / view.Scale;
            view2dViewpoint.Orthogonal_camera.Width = view.Scale * width;
            view2dViewpoint.Orthogonal_camera.Height = view.Scale * height;
        }

        /// <summary>
        /// Replaces each character that Path reports as invalid in file names with '_'; on Windows,
        /// "A:B" becomes "A_B".
        /// </summary>
        private static string ToBlobSafeName(this string filename)
        {
            var unsafeChars = Path.GetInvalidFileNameChars();
            return new string(filename.Select(ch => unsafeChars.Contains(ch) ? '_' : ch).ToArray());
        }

        /// <summary>
        /// Zips every exported model path into an archive next to the first one and posts it.
        /// First() throws on an empty list. The method returns true or throws, and the finally
        /// block runs export cleanup either way.
        /// </summary>
        public static async Task<bool> UploadModelAsync(MessageViewModel mvm, string segmentName, ILogger logger)
        {
            var exportedModelPath = mvm.ExportedModelPaths.First().Path;

            // validate that this is the case - use zip and then save
            var modelArchiveName = Path.ChangeExtension(exportedModelPath, ".zip");
            ModelProcessingService.MergeModelsIntoZipArchive(mvm.ExportedModelPaths.Select(exp => exp.Path), modelArchiveName);

            FlexAPI api = FlexService.GetFlexApi(LogInService.AccessToken);
            try
            {
                // fix name of file
                string simpleName = Path.GetFileNameWithoutExtension(exportedModelPath);
                // Keeps the text after the first '-'. "123-Tower" gives "Tower"; with no '-',
                // IndexOf returns -1 and the whole name is kept.
                string modelName = simpleName.Substring(simpleName.IndexOf('-') + 1);
                var backendName = Path.ChangeExtension(modelName.ToBlobSafeName(), ".ifc");
                var uploadName = Path.ChangeExtension(modelName.ToBlobSafeName(), ".ifczip");

                using (var zipReadStream = System.IO.File.OpenRead(modelArchiveName))
                {
                    // The zip stream stays open for the whole post and is disposed when the using
                    // block ends.
                    var archiveFile = new Xbim.Flex.Client.FileParameter(zipReadStream, uploadName, "application/zip");

                    await api.ModelfilesUpload_PostAsync(archiveFile, mvm.BuildingName, mvm.TenantId.ToString(), segmentName, assetId: mvm.AssetId, modelId: mvm.ModelId).ConfigureAwait(false);
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to upload model");
                throw new Exception("Failed to upload 3D Model", ex);
            }
            finally
            {
                // Runs after both success and failure of the upload.
                FlexCommandHandler.CleanUpIfcExport(mvm);
            }
        }

        /// <summary>
        /// Posts one exported PNG to the message and stores the returned blob on the item for later
        /// use by UpdateConversationAsync. Progress is reported only on success, and the exported
        /// file is deleted whether or not the upload succeeded.
        /// </summary>
        public static async Task<bool> UploadSheetAsync(FlexViewMetaData exportSheet, int conversationId, int messageId, MessageViewModel mvm, ILogger logger)
        {
            try
            {
                CommsAPI api = FlexService.GetCommsApi(LogInService.AccessToken);

                using (FileStream fs = System.IO.File.OpenRead(exportSheet.ExportedPath))
                {
                    var file = new Xbim.Flex.Comms.Client.FileParameter(fs, exportSheet.ViewName, "image/png");

                    // The view's UniqueId is sent along with the file and its content length is
                    // left unset.
                    var uploadBlob = await api.ConversationsMessagesFiles_PostAsync(conversationId, messageId, file, contentLength: null, exportSheet.UniqueId).ConfigureAwait(false);

                    mvm.StepProgress($"Uploaded: {exportSheet.ViewName}");

                    exportSheet.UploadBlob = uploadBlob;

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to upload sheet {sheetName}", exportSheet.ViewName);

                throw new Exception($"Failed to upload sheet {exportSheet.ViewName}", ex);
            }
            finally
            {
                if (System.IO.File.Exists(exportSheet.ExportedPath))
                {
                    System.IO.File.Delete(exportSheet.ExportedPath);
                }
            }
        }
        /// <summary>
        /// Combines CalculateViewOrientation with a perspective or orthographic camera. An active
        /// section box becomes six clipping planes in project coordinates.
        /// </summary>
        private static View Convert3dView(View3D view3d, MessageViewModel meta)
        {
            ProjectLocation projLoc = view3d.Document.ActiveProjectLocation;
            ProjectPosition projOrigin = projLoc.GetProjectPosition(XYZ.Zero);
            Transform rotationTransform = Transform.CreateRotationAtPoint(XYZ.BasisZ, projOrigin.Angle, XYZ.Zero);

            var view3dViewpoint = new Viewpoint
            {
                Guid = view3d.UniqueId
            };

            var viewOrientation = CalculateViewOrientation(view3d, meta);
            double[] heading = viewOrientation.Heading;
            double[] direction = viewOrientation.Direction;
            double[] position = viewOrientation.Position;
            if (view3d.IsPerspective)
            {
                // The perspective width and height come from the raw outline size, with no view
                // scale applied.
                var bbox = view3d.Outline;
                var width = (bbox.Max.U - bbox.Min.U).ToMeters();
                var height = (bbox.Max.V - bbox.Min.V).ToMeters();

                view3dViewpoint.Perspective_camera = new PerspectiveCamera
                {
                    Camera_up_vector = heading,
                    Camera_direction = direction,
                    Camera_view_point = position,
                    Field_of_view = viewOrientation.FOV,

                    Width = width,
                    Height = height,
                };
            }
            else
            {
                view3dViewpoint.Orthogonal_camera = new OrthogonalCamera
                {
                    Camera_up_vector = heading,
                    Camera_direction = direction,
                    Camera_view_point = position,
                };
                SetScale(view3d, view3dViewpoint);
            }

            if (view3d.IsSectionBoxActive)
            {
                var outline = view3d.GetSectionBox();
                // The two box corners go through the box transform into model space, then to
                // project coordinates and metres; points[0] is Min and points[1] is Max.
                var points = new[] { outline.Min, outline.Max }.Select(outline.Transform.OfPoint).Select(p =>
                    {
                        ProjectPosition pointPosition = projLoc.GetProjectPosition(p);
                        return new XYZ(pointPosition.EastWest, pointPosition.NorthSouth, pointPosition.Elevation);
                    }).Select(x => x.ToMeters()).ToList()
                    ;

                // These are specific and ordered
                // 1,0,0 = Front
                // 0,1,0 = Left
                // -1,0,0 = Back
                // 0,-1,0 = Right
                // 0,0,-1 = Top
                // 0,0,1 = Bottom
                // The normals turn with the box transform and true north, as the corners do.
                var directions = new XYZ[]
                    {
                    new XYZ(1,0,0), new XYZ(0,1,0), new XYZ(-1,0,0), new XYZ(0,-1,0), new XYZ(0,0,-1), new XYZ(0,0,1)
                    }.Select(outline.Transform.OfVector).Select(rotationTransform.OfVector).Select(x => new[] { x.X, x.Y, x.Z })
                    .ToList()
                    ;

                // The three planes at the Min corner use the +X, +Y and +Z normals, and the three
                // at the Max corner use their opposites, so every normal points into the box.
                view3dViewpoint.Clipping_planes = new[]
                {
                        new ClippingPlane() {
                            Direction = directions[0],
                            Location = points[0],
                        },
                        new ClippingPlane() {
                            Direction = directions[1],
                            Location = points[0],
                        },
                        new ClippingPlane() {
                            Direction = directions[5],
                            Location = points[0],
                        },
                        new ClippingPlane() {
                            Direction = directions[2],
                            Location = points[1],
                        },
                        new ClippingPlane() {
                            Direction = directions[3],
                            Location = points[1],
                        },
                        new ClippingPlane() {
                            Direction = directions[4],
                            Location = points[1],
                        }
                    };
            }

            // The wrapper uses the view's Name, whereas the callers above overwrite Html with
            // Title where they need it.
            var result = new View() { Viewpoint = view3dViewpoint };
            result.Html = view3d.Name;
            result.ExternalReference = view3d.UniqueId;
            return result;
        }
    }
}
