using System;
using Autodesk.Revit.Proxy.DB.IFC;
using System.Runtime.InteropServices;

namespace Autodesk.Revit.DB.IFC
{

	/// <summary>
	/// This class provides methods for hosted subcomponents access.
	/// </summary>
	public class HostObjectSubcomponentInfo : System.IDisposable
	{
		/// <summary>
		/// The constructor of the managed wrapper, used by the managed factory
		/// </summary>
		/// <param name="proxy">Direct proxy instance of the parent object</param>
		internal HostObjectSubcomponentInfo(object proxy)
		{
			// Only the factory creates this wrapper; a proxy of another type leaves m_proxy null
			// and IsValidObject throws.
			m_proxy = proxy as Autodesk.Revit.Proxy.DB.IFC.HostObjectSubcomponentInfoProxy;
		}

		#region IDisposable implementation
		/// <summary>
		/// Dispose the proxy if there are no other references to it
		/// </summary>
		/// <param name="disposing">true to dispose both managed and unmanaged resources; false to dispose only unmanaged resources.</param>
		protected virtual void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The finalizer path does not dispose the proxy, which may already be finalized
			// itself.
			if (disposing) {
				Autodesk.Revit.Proxy.DB.IFC.HostObjectSubcomponentInfoProxy proxy = m_proxy;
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
				// Throws when m_proxy is null rather than reporting false.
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
		internal Autodesk.Revit.Proxy.DB.IFC.HostObjectSubcomponentInfoProxy getProxy()
		{
			return m_proxy;
		}
		
		/// <summary>
		/// Gets the internal proxy.
		/// </summary>
		internal Autodesk.Revit.Proxy.DB.IFC.HostObjectSubcomponentInfoProxy getProxyAsHostObjectSubcomponentInfoProxy()
		{
			return m_proxy;
		}

		#endregion //Helper_Methods
		
		#region Data_Members
		internal Autodesk.Revit.Proxy.DB.IFC.HostObjectSubcomponentInfoProxy m_proxy = null;
		#endregion
		
		#region IDisposable_Methods
		 
		// IDisposable
		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting unmanaged resources in this class.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Release and finalizer suppression happen together so the object is not cleaned up
			// twice.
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
