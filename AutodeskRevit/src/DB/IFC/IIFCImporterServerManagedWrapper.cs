using System;
namespace Autodesk.Revit.DB.IFC
{
	/// <summary>
	/// Adapts a managed IIFCImporterServer add-in so native import calls reach it through the
	/// IIFCImporterServerBase interface.
	/// </summary>
	internal class IIFCImporterServerManagedWrapper : Autodesk.Revit.DB.ExternalService.IExternalServerManagedWrapper, Autodesk.Revit.Proxy.DB.IFC.IIFCImporterServerBase
	{
		/// <summary>
		/// The constructor used to construct a IIFCImporterServerManagedWrapper, this is used by the factory
		/// </summary>
		/// <param name="managedInstance">The managed object</param>
		internal IIFCImporterServerManagedWrapper(IIFCImporterServer managedInstance)
			: base(managedInstance)
		{
		}

		public virtual void ImportIFC(Autodesk.Revit.Proxy.DB.IFC.ImporterIFCProxy importer)
		{
			Autodesk.Revit.DB.IFC.ImporterIFC value = null;
			// The native importer proxy is wrapped before the add-in sees it.
			Module1.ConvertImporterIfcToManaged(importer, ref value);
			
			// Throws if the held instance is not an IIFCImporterServer, since the cast then yields
			// null.
			this.getManagedIIFCImporterServer().ImportIFC(value);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gets the content of the object which is hold by the underling managed object
		/// </summary>
		internal IIFCImporterServer getManagedIIFCImporterServer()
		{
			return m_managedInstance as IIFCImporterServer;
		}
	}
}
