/*
 * Measures how Revit reports a 3D view's crop box and field of view as the far clip distance
 * changes, and writes the readings to a CSV on the user's desktop named after the view. A first
 * committed transaction puts the eye at the model origin looking along +Y with Z up, and gives the
 * view a small crop box whose local frame sits at the eye. A second transaction steps the far clip
 * parameter through a fixed list of distances and records each resulting crop box, then rolls back
 * so none of those settings stay in the model.
 */
using System;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Serilog;
using Document = Autodesk.Revit.DB.Document;

namespace Flex.Desktop.Addin.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class FlexDump3DViewCommand : IExternalCommand
    {
        Serilog.ILogger log;

        public FlexDump3DViewCommand()
        {
            log = Log.ForContext<FlexHomeCommand>();
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            // XYZ text is "(x, y, z)", so trimming the parentheses leaves three comma-separated
            // numbers that fill three CSV columns.
            string print(XYZ point)
            {
                return point.ToString().Trim('(', ')');
            }

            // Converts radians to degrees for the FOV column, e.g. π/2 gives 90.
            double toDeg(double rad)
            {
                return rad * 180 / Math.PI;    
            }

            // Only the View3D type is checked here; any 3D view passes, and other views end the
            // command as Cancelled.
            if (!(commandData.View is View3D view))
            {
                TaskDialog.Show("Information", "Not in perspective 3D view");
                return Result.Cancelled;
            }


            using (var t = new Transaction(view.Document))
            {
                t.Start("View Reset");

                // Eye at (0,0,0), up direction (0,0,1), forward direction (0,1,0).
                view.SetOrientation(

                    new ViewOrientation3D(
                        new XYZ(0, 0, 0),
                        new XYZ(0, 0, 1),
                        new XYZ(0, 1, 0)
                        ));
                // Local X is model X, local Y is model up, and local Z is model -Y, so the view
                // looks along local -Z; X × Y = (0,-1,0) = Z, which keeps the frame right-handed.
                var transform = Transform.Identity;
                transform.BasisX = new XYZ(1, 0, 0);
                transform.BasisY = new XYZ(0, 0, 1);
                transform.BasisZ = new XYZ(0, -1, 0);
                transform.Origin = view.GetOrientation().EyePosition;

   
                // In local terms this is a 0.2 by 0.2 window in Revit internal length units,
                // running from 0.1 to 10 in front of the eye, since -Z points forward.
                var bb = new BoundingBoxXYZ
                {
                    Transform = new Transform(transform),
                    Max = new XYZ(0.1,0.1, -0.1),  
                    Min = new XYZ(-0.1, -0.1, -10), 
                };

                
                view.CropBox = bb;               
                t.Commit();
            }

            string optFile =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    view.Name + ".csv");

            using (var sw = File.CreateText(optFile))
            using (var t = new Transaction(view.Document))
            {
                t.Start("View Inspection");                          
                sw.WriteLine("Far clipping,Min[X],Min[Y],Min[Z],Max[X],Max[Y],Max[Z],Far distance, Near distance, Min[X],Min[Y],Min[Z],Max[X],Max[Y],Max[Z],FOV");

                // Seventeen far clip offsets, from 1 to 150000, each set in internal units.
                double[] distances = new double[]{ 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000,2000, 5000, 10000, 20000, 50000, 100000, 150000 };

                var far = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);

                foreach (var value in distances)
                {
                    far.Set(value);

                    BoundingBoxXYZ bb = view.CropBox;
                    XYZ actualLow = bb.Transform.OfPoint(bb.Min);
                    XYZ actualHigh = bb.Transform.OfPoint(bb.Max);
                    XYZ eye = view.GetOrientation().EyePosition;       

                    // N and F sit at the crop box's horizontal middle, on its top edge (local
                    // Max.Y) and bottom edge (local Min.Y), at local Max.Z; the angle they make at
                    // the eye is written as the FOV.
                    XYZ N = bb.Transform.OfPoint(new XYZ((bb.Max.X + bb.Min.X) / 2, bb.Max.Y, bb.Max.Z));
                    XYZ F = bb.Transform.OfPoint(new XYZ((bb.Max.X + bb.Min.X) / 2, bb.Min.Y, bb.Max.Z));

                    

                    var v1 = N - eye;
                    var v2 = F - eye;  
                    double ang = v1.AngleTo(v2);
                     
                    // The Z values are negated to become distances in front of the eye; a local
                    // Min.Z of -10 becomes a far distance of 10.
                    sw.WriteLine($"{value}," +
                                 $"{print(bb.Min)},{print(bb.Max)}," +
                                 $"{-bb.Min.Z},{-bb.Max.Z}," +
                                 $"{print(actualLow)},{print(actualHigh)}," +                                 
                                 $"{toDeg(ang)}");                    
                }

                // Rolling back discards every far clip change, so the view keeps only the reset
                // made by the first transaction.
                t.RollBack();

                sw.Close();
            }


            TaskDialog.Show("Information", "Values saved to '" + optFile + "'");
            return Result.Succeeded;
        }
    }
}
