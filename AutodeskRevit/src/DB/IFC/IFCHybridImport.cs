using System;
using Autodesk.Revit.Proxy.DB.IFC;
using System.Runtime.InteropServices;

namespace Autodesk.Revit.DB.IFC
{
	/// <summary>
	/// This class provides hybrid IFC import.
	/// </summary>
	public class IFCHybridImport : System.IDisposable
	{
		/// <summary>
		/// The constructor of the managed wrapper, used by the managed factory
		/// </summary>
		/// <param name="proxy">Direct proxy instance of the parent object</param>
		internal IFCHybridImport(object proxy)
		{
			// A proxy of another type leaves m_proxy null; IsValidObject then throws.
			m_proxy = proxy as Autodesk.Revit.Proxy.DB.IFC.IFCHybridImportProxy;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public IFCHybridImport()
		{
			// The native hybrid importer comes from the module helper; this wrapper owns the
			// returned proxy until Dispose.
			m_proxy = Module1.CreateIFCHybridImportProxy();
			GC.KeepAlive(this);
		}
		
		#region IDisposable implementation
		/// <summary>
		/// Dispose the proxy if there are no other references to it
		/// </summary>
		/// <param name="disposing">true to dispose both managed and unmanaged resources; false to dispose only unmanaged resources.</param>
		protected virtual void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only explicit disposal releases the native importer; the finalizer path leaves it
			// alone.
			if (disposing) {
				Autodesk.Revit.Proxy.DB.IFC.IFCHybridImportProxy proxy = m_proxy;
				if (null != proxy) {
					proxy.Dispose();
				}
			}
			GC.KeepAlive(this);
		}
		#endregion
		
		
		#region Properties
		/// <summary>
		/// Indicates whether the current object is valid (not deleted).
		/// </summary>
		public bool IsValidObject
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Throws when m_proxy is null rather than returning false.
				bool isValidObject = this.m_proxy.IsValidObject;
				GC.KeepAlive(this);
				return isValidObject;
			}
		}
		#endregion

		#region Helper_Methods
		/// <summary>
		/// Gets the internal proxy.
		/// </summary>
		internal Autodesk.Revit.Proxy.DB.IFC.IFCHybridImportProxy getProxy()
		{
			return m_proxy;
		}
		
		/// <summary>
		/// Gets the internal proxy.
		/// </summary>
		internal Autodesk.Revit.Proxy.DB.IFC.IFCHybridImportProxy getProxyAsIFCHybridImportProxy()
		{
			return m_proxy;
		}

		#endregion //Helper_Methods
		
		#region Data_Members
		internal Autodesk.Revit.Proxy.DB.IFC.IFCHybridImportProxy m_proxy = null;
		#endregion
		
		#region IDisposable_Methods
		 
		// IDisposable
		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting unmanaged resources in this class.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Explicit disposal releases the proxy and then suppresses finalization so it runs
			// once.
			if (disposing)
			{
				this.ReleaseUnmanagedResources(true);
				GC.SuppressFinalize(this);
			}
			else
			{
				this.ReleaseUnmanagedResources(false);
			}
		}
		public void Dispose()
		{
			Dispose(true);
			// Repeats the suppression from Dispose(true); harmless.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
			
		#endregion
		}
}
