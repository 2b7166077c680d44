/*
 * Registers a factory that wraps objects implementing IExporterIFC. create() builds the instance,
 * and its constructor adds it to MapOfManagedWrapperCreators under typeof(IExporterIFC), so the
 * registration exists only after create() runs.
 */
using Autodesk.Revit.Proxy;


namespace Autodesk.Revit.DB.IFC
{
	internal class IExporterIFCInterfaceWrapperCreator : InterfaceManagedWrapperCreator
	{
		private static IExporterIFCInterfaceWrapperCreator s_managedWrapperCreator = null;
		public static void create()
		{
			s_managedWrapperCreator = new IExporterIFCInterfaceWrapperCreator();
		}

		public virtual ProxyInterfaceBase createManagedWrapper(object interfaceObject)
		{
			// A null or non-IExporterIFC object falls through and gets null.
			if (interfaceObject is IExporterIFC)
			{
				return new IExporterIFCManagedWrapper(interfaceObject as IExporterIFC) as ProxyInterfaceBase;
			}
			return null;
		}
		/// <summary>
		/// The constructor
		/// </summary>
		private IExporterIFCInterfaceWrapperCreator()
		{
			MapOfManagedWrapperCreators.add(typeof(IExporterIFC), this);
		}
	}
}
