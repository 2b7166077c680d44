/*
 * Registers a bridge creator for IExporterIFC. create stores a new instance in a static field, and
 * the private constructor adds that instance to MapOfBridgeCreators under the interface type.
 */
using Autodesk.Revit.Exceptions;
using Autodesk.Revit;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.IFC;
namespace Autodesk.Revit.DB.IFC
{
  internal class IExporterIFCBridgeCreator : InterfaceBridgeCreator
  {
    private static IExporterIFCBridgeCreator s_bridgeCreator;

    public static void create()
    {
      s_bridgeCreator = new IExporterIFCBridgeCreator();
    }

    private IExporterIFCBridgeCreator()
    {
      MapOfBridgeCreators.add(typeof (IExporterIFC), this);
    }
  }
}
