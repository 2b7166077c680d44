using System;
namespace Autodesk.Revit.DB.IFC
{
	/// <summary>
	/// Adapts a managed IExporterIFC add-in so native code can call it through the IExporterIFCBase
	/// proxy interface.
	/// </summary>
	internal class IExporterIFCManagedWrapper : Autodesk.Revit.DB.ExternalService.IExternalServerManagedWrapper, Autodesk.Revit.Proxy.DB.IFC.IExporterIFCBase
	{
		/// <summary>
		/// The constructor used to construct a IExporterIFCManagedWrapper, this is used by the factory
		/// </summary>
		/// <param name="managedInstance">The managed object</param>
		internal IExporterIFCManagedWrapper(IExporterIFC managedInstance)
			: base(managedInstance)
		{
		}

		public virtual void ExportIFC(Autodesk.Revit.Proxy.DB.DocumentProxy document, Autodesk.Revit.Proxy.DB.IFC.ExporterIFCProxy exporter, Autodesk.Revit.Proxy.DB.ViewProxy filterView)
		{
			Autodesk.Revit.DB.Document managedDocument = null;
			// Each native proxy argument is turned into its managed wrapper before the add-in is
			// called; a null input presumably leaves the wrapper null.
			Module1.ConvertDocumentToManaged(document, ref managedDocument);
			
			Autodesk.Revit.DB.IFC.ExporterIFC managedExporter = null;
			Module1.ConvertExporterIfcToManaged(exporter, ref managedExporter);
			
			Autodesk.Revit.DB.View managedFilterView = null;
			Module1.ConvertViewToManaged(filterView, ref managedFilterView);
			
			// getManagedIExporterIFC returns null if the held instance is not an IExporterIFC,
			// which would throw here.
			this.getManagedIExporterIFC().ExportIFC(managedDocument, managedExporter, managedFilterView);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gets the content of the object which is hold by the underling managed object
		/// </summary>
		internal IExporterIFC getManagedIExporterIFC()
		{
			return m_managedInstance as IExporterIFC;
		}
	}
}
