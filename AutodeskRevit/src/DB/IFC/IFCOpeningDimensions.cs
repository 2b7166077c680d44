using System;
using Autodesk.Revit.Proxy.DB.IFC;
using System.Runtime.InteropServices;

namespace Autodesk.Revit.DB.IFC
{

	/// <summary>
	/// This class provides access to the geometry of a specific IFC opening for custom export.
	/// </summary>
	public class IFCOpeningDimensions : System.IDisposable
	{
		/// <summary>
		/// The constructor of the managed wrapper, used by the managed factory
		/// </summary>
		/// <param name="proxy">Direct proxy instance of the parent object</param>
		internal IFCOpeningDimensions(object proxy)
		{
			// A proxy of another type leaves m_proxy null; IsValidObject then throws.
			m_proxy = proxy as Autodesk.Revit.Proxy.DB.IFC.IFCOpeningDimensionsProxy;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public IFCOpeningDimensions(IFCAnyHandle openingHandle)
		{
			// Dimensions are read from the given opening handle by the native helper.
			m_proxy = Module1.CreateIFCOpeningDimensionsProxy(openingHandle);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public IFCOpeningDimensions()
		{
			// Builds an instance with no opening handle behind it.
			m_proxy = Module1.CreateIFCOpeningDimensionsProxy();
			GC.KeepAlive(this);
		}
		
		#region IDisposable implementation
		/// <summary>
		/// Dispose the proxy if there are no other references to it
		/// </summary>
		/// <param name="disposing">true to dispose both managed and unmanaged resources; false to dispose only unmanaged resources.</param>
		protected virtual void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only explicit disposal releases the native dimensions; a finalizer run leaves the
			// proxy to its own cleanup.
			if (disposing) {
				Autodesk.Revit.Proxy.DB.IFC.IFCOpeningDimensionsProxy proxy = m_proxy;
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
		internal Autodesk.Revit.Proxy.DB.IFC.IFCOpeningDimensionsProxy getProxy()
		{
			return m_proxy;
		}
		
		/// <summary>
		/// Gets the internal proxy.
		/// </summary>
		internal Autodesk.Revit.Proxy.DB.IFC.IFCOpeningDimensionsProxy getProxyAsIFCOpeningDimensionsProxy()
		{
			return m_proxy;
		}

		#endregion //Helper_Methods
		
		#region Data_Members
		internal Autodesk.Revit.Proxy.DB.IFC.IFCOpeningDimensionsProxy m_proxy = null;
		#endregion
		
		#region IDisposable_Methods
		 
		// IDisposable
		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting unmanaged resources in this class.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Explicit disposal suppresses finalization after release so the release runs once per
			// wrapper.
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
			// Duplicates the suppression in Dispose(true); it has no further effect.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
			
		#endregion
		}
}
