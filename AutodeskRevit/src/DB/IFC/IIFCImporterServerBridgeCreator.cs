/*
 * Registers a bridge creator for IIFCImporterServer. create stores a new instance in a static
 * field, and the private constructor adds that instance to MapOfBridgeCreators under the interface
 * type.
 */
using Autodesk.Revit.Exceptions;
using Autodesk.Revit;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.IFC;
namespace Autodesk.Revit.DB.IFC
{
  internal class IIFCImporterServerBridgeCreator : InterfaceBridgeCreator
  {
    private static IIFCImporterServerBridgeCreator s_bridgeCreator;

    public static void create()
    {
      s_bridgeCreator = new IIFCImporterServerBridgeCreator();
    }

    private IIFCImporterServerBridgeCreator()
    {
      MapOfBridgeCreators.add(typeof (IIFCImporterServer), this);
    }
  }
}
