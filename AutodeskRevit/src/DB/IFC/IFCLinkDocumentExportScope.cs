using System;
using Autodesk.Revit.Proxy.DB.IFC;
using System.Runtime.InteropServices;

namespace Autodesk.Revit.DB.IFC
{
	/// <summary>
	/// This class provides wrapper for IFCLinkDocumentExportScope
	/// </summary>
	public class IFCLinkDocumentExportScope : System.IDisposable
	{
		/// <summary>
		/// The constructor of the managed wrapper, used by the managed factory
		/// </summary>
		/// <param name="proxy">Direct proxy instance of the parent object</param>
		internal IFCLinkDocumentExportScope(object proxy)
		{
			// A proxy of another type leaves m_proxy null; IsValidObject then throws.
			m_proxy = proxy as Autodesk.Revit.Proxy.DB.IFC.IFCLinkDocumentExportScopeProxy;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public IFCLinkDocumentExportScope(Document pADoc)
		{
			// Holds a native scope for pADoc; dispose it so the scope ends deterministically
			// instead of waiting on collection.
			m_proxy = Module1.CreateIFCLinkDocumentExportScopeProxy(pADoc);
			GC.KeepAlive(this);
		}

		#region IDisposable implementation
		/// <summary>
		/// Dispose the proxy if there are no other references to it
		/// </summary>
		/// <param name="disposing">true to dispose both managed and unmanaged resources; false to dispose only unmanaged resources.</param>
		protected virtual void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The finalizer path releases nothing; the native scope ends only through Dispose.
			if (disposing) {
				Autodesk.Revit.Proxy.DB.IFC.IFCLinkDocumentExportScopeProxy proxy = m_proxy;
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
				// Throws NullReferenceException when m_proxy is null rather than reporting false.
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
		internal Autodesk.Revit.Proxy.DB.IFC.IFCLinkDocumentExportScopeProxy getProxy()
		{
			return m_proxy;
		}
		
		/// <summary>
		/// Gets the internal proxy.
		/// </summary>
		internal Autodesk.Revit.Proxy.DB.IFC.IFCLinkDocumentExportScopeProxy getProxyAsIFCLinkDocumentExportScopeProxy()
		{
			return m_proxy;
		}

		#endregion //Helper_Methods
		
		#region Data_Members
		internal Autodesk.Revit.Proxy.DB.IFC.IFCLinkDocumentExportScopeProxy m_proxy = null;
		#endregion
		
		#region IDisposable_Methods
		 
		// IDisposable
		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting unmanaged resources in this class.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Finalization is suppressed here for explicit disposal, so the finalizer never
			// releases the proxy a second time.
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
			// Repeats the suppression done in Dispose(true); removing either one alone changes
			// nothing.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
			
		#endregion
		}
}
