using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace RevitHost
{
    /// <summary>
    /// A small sample document built through the host stand-in: project information, two levels,
    /// a few walls and doors, a perspective 3D view, a plan view, a sheet and a schedule.
    /// </summary>
    public static class SampleDocument
    {
        public static Document Create(Application application, UnitSystem unitSystem = UnitSystem.Metric)
        {
            var doc = new Document(application, "Sample Project");
            doc.SetUnits(new Units(unitSystem));
            using (var t = new Transaction(doc, "Sample"))
            {
                t.Start();
                doc.ProjectInformation.Name = "Sample Building";
                doc.ProjectInformation.Address = "1 Sample Street";
                doc.SiteLocation.PlaceName = "Newcastle";
                doc.SiteLocation.Latitude = 0.96;
                doc.SiteLocation.Longitude = -0.028;
                doc.AddElement(new Level { Name = "Level 0", Elevation = 0 });
                var level1 = doc.AddElement(new Level { Name = "Level 1", Elevation = 10 });
                doc.AddElement(new ViewFamilyType { Name = "3D View", ViewFamily = ViewFamily.ThreeDimensional });
                var walls = new Category(BuiltInCategory.OST_Walls);
                var wallType = doc.AddElement(new ElementType { FamilyName = "Basic Wall", Name = "Generic 200mm", Category = walls });
                wallType.AddParameter("Type Comments", StorageType.String, "Load bearing");
                FamilyInstance firstWall = null;
                for (int i = 0; i < 3; i++)
                {
                    var wall = doc.AddElement(new FamilyInstance { Name = "Wall " + (i + 1), Category = walls, TypeId = wallType.Id, Location = new XYZ(i * 10, 0, 0) });
                    wall.AddParameter("Mark", StorageType.String, "W" + (i + 1));
                    wall.AddParameter("Length", StorageType.Double, 10.0 * (i + 1), unitType: UnitType.UT_Length);
                    wall.AddParameter("Area", StorageType.Double, 100.0 * (i + 1), unitType: UnitType.UT_Area);
                    firstWall = firstWall ?? wall;
                }
                var doors = new Category(BuiltInCategory.OST_Doors);
                var doorType = doc.AddElement(new ElementType { FamilyName = "Single Door", Name = "900 x 2100", Category = doors });
                doc.AddElement(new FamilyInstance { Name = "Door 1", Category = doors, TypeId = doorType.Id, Location = new XYZ(5, 0, 0), Host = firstWall })
                    .AddParameter("Mark", StorageType.String, "D1");

                var view3d = doc.AddElement(new View3D { IsPerspective = true });
                view3d.Name = "Perspective";
                doc.AddElement(new ViewPlan { ViewType = ViewType.FloorPlan, GenLevelId = level1.Id }).Name = "Level 1";
                var sheet = doc.AddElement(new ViewSheet { SheetNumber = "A101" });
                sheet.Name = "General Arrangement";
                sheet.AddViewport(view3d, new XYZ(1, 1, 0));
                var schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Walls));
                schedule.Name = "Wall Schedule";
                schedule.Definition.AddField("Mark");
                schedule.Definition.AddField("Length");
                schedule.Definition.AddField("Area");
                schedule.Definition.AddField("Type Comments");
                doc.ActiveView = view3d;
                t.Commit();
            }
            return doc;
        }
    }
}
