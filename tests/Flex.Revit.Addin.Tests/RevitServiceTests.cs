/*
 * Tests RevitService and the Flex view models against fresh Host documents. They cover settings
 * kept in the document, grouping and selection of views, filtering of printable views and
 * schedules, Flex 3D template views, project information, schedule definitions and IFC export of
 * linked documents. The helpers build elements inside transactions. Link names each instance
 * "<title>.rvt : <guid>", and ExportLinks reads the last character of that name as the instance's
 * GUID, so the GUIDs used here are single letters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Flex.Desktop.Addin.Services;
using Flex.Desktop.Addin.Utilities;
using Flex.Desktop.Addin.ViewModels;
using Flex.Revit.Addin.Services;
using Flex.Revit.Addin.ViewModels;
using Xunit;

namespace Flex.Revit.Addin.Tests
{
    [Collection("Host")]
    public class RevitServiceTests
    {
        private static T Add<T>(Document doc, Func<T> create, string name) where T : Element
        {
            // Adding and naming both happen between Start and Commit, and the element is returned
            // only after the commit.
            using (var t = new Transaction(doc, "Add"))
            {
                t.Start();
                var element = doc.AddElement(create());
                element.Name = name;
                t.Commit();
                return element;
            }
        }

        [Fact]
        public void FlexSettings_are_saved_in_the_document_and_loaded_back()
        {
            var host = new Host();
            // A fresh sample document starts with no message templates.
            Assert.Empty(FlexSettings.Load(host.Document).MessageTemplateSettings);

            var template = new FlexTemplateSettings { TemplateName = "Weekly", View3dUniqueId = host.Document.ActiveView.UniqueId, ViewUniqueIds = new List<string> { "a", "b" } };
            // No transaction is opened around this save, whereas the profile save below is wrapped
            // in one.
            RevitService.SaveFlexSettings(host.Document, new FlexSettings { TenantId = "me", AssetId = 7, LastTemplateName = "Weekly", MessageTemplateSettings = new List<FlexTemplateSettings> { template } });

            var loaded = FlexSettings.Load(host.Document);
            Assert.Equal("me", loaded.TenantId);
            Assert.Equal(7, loaded.AssetId);
            Assert.Equal("Weekly", loaded.LastTemplateName);
            var back = loaded.MessageTemplateSettings.Single();
            Assert.Equal(template.View3dUniqueId, back.View3dUniqueId);
            // The view ids come back in the order they were saved.
            Assert.Equal(new[] { "a", "b" }, back.ViewUniqueIds);
            // A second Host's document has no templates, so the saved settings live in the first
            // document and not in any shared store.
            Assert.Empty(FlexSettings.Load(new Host().Document).MessageTemplateSettings);

            // The communication profile on a 3D view keeps its workspace and asset too.
            var view = host.Document.Get<View3D>().First();
            using (var t = new Transaction(host.Document, "Profile"))
            {
                t.Start();
                new FlexCommunicationProfile { TenantId = "me", AssetId = 7 }.Save(view);
                t.Commit();
            }
            var profile = FlexCommunicationProfile.Load(view);
            Assert.Equal("me", profile.TenantId);
            Assert.Equal(7, profile.AssetId);
        }

        [Fact]
        public void ViewTypeCollection_groups_selects_and_follows_the_views()
        {
            var host = new Host();
            var views = new ViewTypeCollection();
            // The 3D group is fetched before any views are added. The same object is checked again
            // after ClearViews.
            var threeD = views.ThreeDViews();
            views.AddRange(RevitService.GetPrintableViews(host.Document).Select(v => new FlexViewMetaData(v)));
            views.AddRange(RevitService.GetPrintableSchedules(host.Document).Select(v => new FlexViewMetaData(v)));
            var sheet = host.Document.Get<ViewSheet>().Single();
            var schedule = host.Document.Get<ViewSchedule>().Single();
            // The views and schedules fall into exactly these four groups, in this order.
            Assert.Equal(new[] { "ThreeD", "FloorPlan", "DrawingSheet", "Schedule" }, views.Select(g => g.ViewTypeName));

            var changes = 0;
            views.SelectionStateChanged += (s, e) => changes++;
            // Only the sheet and the schedule are named in the template, so only they become
            // selected.
            views.SetSelection(new FlexTemplateSettings { ViewUniqueIds = new List<string> { sheet.UniqueId, schedule.UniqueId } });
            Assert.Equal(new[] { sheet.UniqueId, schedule.UniqueId }, views.SelectedViews().Select(v => v.UniqueId));
            threeD.Single().IsSelected = true;
            // One change is counted across the SetSelection call and the IsSelected toggle
            // together.
            Assert.Equal(1, changes);
            // The selection is the sheet, the schedule and the one 3D view.
            Assert.Equal(3, views.SelectedViews().Count());

            var added = Add(host.Document, () => new View3D(), "Another");
            // A new View3D joins the existing 3D group instead of forming a new group.
            views.Add(new FlexViewMetaData(added));
            Assert.Equal(2, threeD.Count);
            // Update finds the entry by the view it describes and replaces its name.
            views.Update(new FlexViewMetaData(added) { ViewName = "Renamed" });
            Assert.Equal("Renamed", threeD.Last().ViewName);
            threeD.Last().IsSelected = true;
            Assert.Equal(2, threeD.CountSelected);
            // Remove works by element id and reports whether anything was removed; removing a
            // selected view also lowers CountSelected from 2 to 1.
            Assert.True(views.Remove(added.Id));
            Assert.Single(threeD);
            Assert.Equal(1, threeD.CountSelected);

            var first = threeD.Single();
            // ClearViews empties the 3D group but keeps the same group object, so references taken
            // earlier stay valid.
            views.ClearViews();
            Assert.Same(threeD, views.ThreeDViews());
            Assert.Empty(threeD);
            Assert.Equal(0, threeD.CountSelected);
            // A cleared view no longer counts.
            first.IsSelected = false;
            Assert.Equal(0, threeD.CountSelected);
            // After clearing, the collection holds only the 3D group.
            Assert.Single(views);
        }

        [Fact]
        public void Printable_views_and_schedules_leave_out_templates_and_excluded_kinds()
        {
            var host = new Host();
            var doc = host.Document;
            // Each view added here must be filtered out: two templates, a material takeoff, a
            // sheet list, an embedded schedule and a titleblock revision schedule.
            Add(doc, () => new View3D { IsTemplate = true }, "Template");
            Add(doc, () => new ViewSchedule { IsTemplate = true }, "Schedule template");
            Add(doc, () => new ViewSchedule(), "Takeoff").Definition.IsMaterialTakeoff = true;
            Add(doc, () => new ViewSchedule(), "Sheet list").Definition.CategoryId = new ElementId(BuiltInCategory.OST_Sheets);
            Add(doc, () => new ViewSchedule(), "Embedded").Definition.IsEmbedded = true;
            Add(doc, () => new ViewSchedule { IsTitleblockRevisionSchedule = true }, "Revisions");

            Assert.DoesNotContain(RevitService.GetPrintableViews(doc), v => v.IsTemplate);
            // With true as the second argument, only the sample's "General Arrangement" view is
            // returned.
            Assert.Equal(new[] { "General Arrangement" }, RevitService.GetPrintableViews(doc, true).Select(v => v.Name));
            // Of all the schedules, only the sample's own survives the filters.
            Assert.Equal(new[] { "Wall Schedule" }, RevitService.GetPrintableSchedules(doc).Select(s => s.Name));
        }

        [Fact]
        public void Template_views_are_created_renamed_and_deleted()
        {
            var doc = new Host().Document;
            // Without a name, the view takes RevitService.FlexDefaultViewName.
            var first = RevitService.CreateDefaultFlexView3D(doc);
            var second = RevitService.CreateDefaultFlexView3D(doc, "Second");

            // The Flex view type is made once and then reused.
            Assert.Single(doc.Get<ViewFamilyType>(), t => t.Name == RevitService.FlexViewTypeName);
            // The Flex 3D views come back in creation order.
            Assert.Equal(new[] { RevitService.FlexDefaultViewName, "Second" }, RevitService.GetFlex3DViews(doc).Select(v => v.Name));
            // With two Flex views present, GetFlex3DView returns the one with the default name.
            Assert.Equal(first.UniqueId, RevitService.GetFlex3DView(doc).UniqueId);
            using (var t = new Transaction(doc, "Style"))
            {
                t.Start();
                // The call returns true inside the transaction and leaves the view's graphics
                // style set to flat colours.
                Assert.True(first.SetConsistentColourRendering(doc));
                t.Commit();
            }
            Assert.Equal((int)DisplayStyle.FlatColors, doc.GetElement(first.UniqueId).get_Parameter(BuiltInParameter.MODEL_GRAPHICS_STYLE).AsInteger());

            // RenameTemplate returns an object carrying the new ViewName and also renames the
            // element itself.
            Assert.Equal("Renamed", RevitService.RenameTemplate(doc, second.UniqueId, "Renamed").ViewName);
            Assert.Equal("Renamed", doc.GetElement(second.UniqueId).Name);
            RevitService.DeleteTemplate(doc, second.UniqueId);
            // Once the template is deleted, looking it up by UniqueId gives null.
            Assert.Null(doc.GetElement(second.UniqueId));
        }

        [Fact]
        public void Parameter_names_are_equal_ignoring_case()
        {
            // The two view models differ only in the case of their names.
            var names = new[] { "Mark", "MARK" }.Select(n => new ParameterViewModel(TypeOrInstance.INSTANCE, ElementId.InvalidElementId, n));
            Assert.Single(names.Distinct(new ParameterViewModelNameComparer()));
        }

        [Fact]
        public void Address_building_name_and_schedule_definition()
        {
            var doc = new Host().Document;
            // Both edits are made with no transaction opened by the test.
            RevitService.EditAddress(doc, "2 New Street");
            RevitService.RenameBuilding(doc, "New Building");
            Assert.Equal("2 New Street", doc.ProjectInformation.Address);
            Assert.Equal("New Building", doc.ProjectInformation.Name);

            var schedule = RevitService.GetScheduleDefinition(doc.Get<ViewSchedule>().Single(), doc);
            Assert.Equal("Wall Schedule", schedule.ScheduleName);
            // The columns keep the schedule's field order.
            Assert.Equal(new[] { "Mark", "Length", "Area", "Type Comments" }, schedule.Columns.Select(c => c.ColumnName));
            Assert.Equal(3, schedule.NumberOfRows);
        }

        /// <summary>A sample document saved as a link file of the folder (the host's paths are Windows paths).</summary>
        private static Document LinkFile(Host host, string folder, string title)
        {
            // Each call creates its own document, so every linked file name gets a separate
            // document.
            var linked = RevitHost.SampleDocument.Create(host.Application);
            linked.Title = title;
            // The file goes under a "links" subfolder of the test folder as "<title>.rvt".
            Application.SaveAs(linked, Path.Combine(folder, "links\\" + title + ".rvt"));
            return linked;
        }

        private static RevitLinkInstance Link(Host host, Document linked, Transform transform, string guid)
        {
            // The name format is what ExportLinks depends on: "Structure.rvt : A" yields the GUID
            // "A".
            return Add(host.Document, () => new RevitLinkInstance
            {
                LinkedDocument = linked,
                Category = new Category(BuiltInCategory.OST_RvtLinks),
                Transform = transform
            }, linked.Title + ".rvt : " + guid);
        }

        private static List<LinkedExportWithTransform> ExportLinks(Host host, string folder, IEnumerable<RevitLinkInstance> instances)
        {
            // The list starts with the host's own file at the identity transform.
            // ExportLinkedDocuments adds one entry for each exported link after it.
            var files = new List<LinkedExportWithTransform> { new LinkedExportWithTransform { Path = Path.Combine(folder, "host.ifc"), Transform = Transform.Identity } };
            // Maps each instance's element id to the last character of its name. ToDictionary
            // throws if an id appears twice.
            var guids = instances.ToDictionary(i => i.Id, i => i.Name.Substring(i.Name.Length - 1));
            RevitService.ExportLinkedDocuments(host.Document, files, guids, new IFCExportOptions());
            return files;
        }

        [Fact]
        public void Linked_exports_of_two_instances_of_one_file_are_named_apart()
        {
            var host = new Host();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var linked = LinkFile(host, folder, "Structure");
            // The two instances of one file sit 10 and 20 feet along X.
            var instances = new[] { "A", "B" }.Select(guid => Link(host, linked, Transform.CreateTranslation(new XYZ(guid == "A" ? 10 : 20, 0, 0)), guid)).ToList();

            var files = ExportLinks(host, folder, instances);

            // A file placed twice gets the instance GUID in each name, as in
            // "host-Structure-A.ifc".
            Assert.Equal(new[] { "host.ifc", "host-Structure-A.ifc", "host-Structure-B.ifc" }, files.Select(f => Path.GetFileName(f.Path)));
            // Only the linked outputs are checked on disk, not host.ifc.
            Assert.All(files.Skip(1), f => Assert.True(File.Exists(f.Path)));
            // Placed in the host's length unit (mm).
            Assert.Equal(3048, files[1].Transform.Origin.X, 6);
        }

        [Fact]
        public void Links_that_cannot_be_exported_are_skipped_and_the_others_exported()
        {
            var host = new Host();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var mirror = Transform.Identity;
            // Negating the X basis turns the identity into a mirror.
            mirror.BasisX = -XYZ.BasisX;
            var missing = LinkFile(host, folder, "Missing");
            // The document stays in memory but its file is gone from disk.
            File.Delete(missing.PathName);
            // A file whose only instance is mirrored, a file that is not on disk, and one that exports.
            var instances = new[]
            {
                Link(host, LinkFile(host, folder, "Mirrored"), mirror, "A"),
                Link(host, missing, Transform.Identity, "B"),
                Link(host, LinkFile(host, folder, "Good"), Transform.Identity, "C")
            };

            var files = ExportLinks(host, folder, instances);

            // Only "Good" is exported. With a single instance, its name has no GUID suffix.
            Assert.Equal(new[] { "host.ifc", "host-Good.ifc" }, files.Select(f => Path.GetFileName(f.Path)));
            Assert.True(File.Exists(files[1].Path));
        }
    }
}
