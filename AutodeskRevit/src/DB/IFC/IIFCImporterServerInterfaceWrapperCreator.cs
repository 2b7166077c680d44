/*
 * Registers a factory that wraps objects implementing IIFCImporterServer. create() builds the
 * instance, and its constructor adds it to MapOfManagedWrapperCreators under
 * typeof(IIFCImporterServer), so that registration exists only once create() has run.
 */
using Autodesk.Revit.Proxy;


namespace Autodesk.Revit.DB.IFC
{
	internal class IIFCImporterServerInterfaceWrapperCreator : InterfaceManagedWrapperCreator
	{
		private static IIFCImporterServerInterfaceWrapperCreator s_managedWrapperCreator = null;
		public static void create()
		{
			// Each call constructs a new creator, which adds itself to the map again.
			s_managedWrapperCreator = new IIFCImporterServerInterfaceWrapperCreator();
		}

		public virtual ProxyInterfaceBase createManagedWrapper(object interfaceObject)
		{
			if (interfaceObject is IIFCImporterServer)
			{
				return new IIFCImporterServerManagedWrapper(interfaceObject as IIFCImporterServer) as ProxyInterfaceBase;
			}
			// A null or non-IIFCImporterServer object gets no wrapper.
			return null;
		}
		/// <summary>
		/// The constructor
		/// </summary>
		private IIFCImporterServerInterfaceWrapperCreator()
		{
			MapOfManagedWrapperCreators.add(typeof(IIFCImporterServer), this);
		}
	}
}
