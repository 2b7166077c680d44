using System;
using Autodesk.Revit.Proxy.DB.IFC;
using System.Runtime.InteropServices;

namespace Autodesk.Revit.DB.IFC
{
	/// <summary>
	/// This class provides methods for IFCGuidKey
	/// </summary>
	public partial class IFCGuidKey : System.IDisposable
	{
		/// <summary>
		/// The constructor of the managed wrapper, used by the managed factory
		/// </summary>
		/// <param name="proxy">Direct proxy instance of the parent object</param>
		internal IFCGuidKey(object proxy)
		{
			// The factory may pass any object; a proxy of another type leaves m_proxy null, and
			// IsValidObject then throws.
			m_proxy = proxy as Autodesk.Revit.Proxy.DB.IFC.IFCGuidKeyProxy;
		}

		/// <summary>
		/// Constructor from string.
		/// </summary>
		public IFCGuidKey(string ifcGuid)
		{
			// The native key is built by the module helper; this wrapper only holds the returned
			// proxy.
			m_proxy = Module1.CreateIFCGuidKeyProxy(ifcGuid);
			// Keeps this instance reachable until the proxy is stored, so a finalizer cannot run
			// mid-construction.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public IFCGuidKey(IFCGuidKey other)
		{
			// The copy gets its own proxy from the helper rather than sharing other's, so
			// disposing one leaves the other usable.
			m_proxy = Module1.CreateIFCGuidKeyProxy(other);
			GC.KeepAlive(this);
		}
		
		#region IDisposable implementation
		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting unmanaged resources in this class.
		/// </summary>
		private void DisposeManagedResources()
		{
			ReleaseUnmanagedResources(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Performs tasks associated with finalizing this instance.
		/// </summary>
		private void FinalizeUnmanagedResources()
		{
			ReleaseUnmanagedResources(false);
		}
		
		/// <summary>
		/// Dispose the proxy if there are no other references to it
		/// </summary>
		/// <param name="disposing">true to dispose both managed and unmanaged resources; false to dispose only unmanaged resources.</param>
		protected virtual void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only an explicit Dispose releases the proxy; the finalizer path touches no other
			// managed object, since it may already be finalized.
			if (disposing) {
				Autodesk.Revit.Proxy.DB.IFC.IFCGuidKeyProxy proxy = m_proxy;
				if (null != proxy) {
					proxy.Dispose();
				}
			}
			GC.KeepAlive(this);
		}
		#endregion
		
		
		#region Properties

		/// <summary>
		/// Overrides inherited method.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Equals(object other)
		{
			// Equality is by IFCGlobalId string, not by proxy identity, so two wrappers of the
			// same GUID compare equal.
			if (null == other)
			{
				return false;
			}
			IFCGuidKey ifcGuidKey = other as IFCGuidKey;
			if (null == ifcGuidKey)
			{
				return false;
			}
			string globalId = this.IFCGlobalId;
			string otherGlobalId = ifcGuidKey.IFCGlobalId;
			// Two null ids count as equal; a null and a non-null id never do.
			if (null == globalId)
			{
				bool result = null == otherGlobalId;
				GC.KeepAlive(this);
				return result;
			}
			if (null == otherGlobalId)
			{
				GC.KeepAlive(this);
				return false;
			}
			bool result2 = globalId.Equals(otherGlobalId);
			GC.KeepAlive(this);
			return result2;
		}
		/// <summary>
		/// Overrides inherited method.
		/// </summary>
		public override int GetHashCode()
		{
			// Must agree with Equals, which compares IFCGlobalId; a null id here throws even
			// though Equals accepts it.
			int hashCode = this.IFCGlobalId.GetHashCode();
			GC.KeepAlive(this);
			return hashCode;
		}
		/// <summary>
		/// Indicates whether the current object is valid (not deleted).
		/// </summary>
		public bool IsValidObject
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Throws if m_proxy is null, as after construction from an object that is not an
				// IFCGuidKeyProxy.
				bool isValidObject = this.m_proxy.IsValidObject;
				GC.KeepAlive(this);
				return isValidObject;
			}
		}
		#endregion

		/// <summary>
		/// Dispose(true) already suppresses finalization in DisposeManagedResources; the second
		/// call is harmless.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
		#region Helper_Methods
		/// <summary>
		/// Gets the internal proxy.
		/// </summary>
		internal Autodesk.Revit.Proxy.DB.IFC.IFCGuidKeyProxy getProxy()
		{
			return m_proxy;
		}
		
		/// <summary>
		/// Gets the internal proxy.
		/// </summary>
		internal Autodesk.Revit.Proxy.DB.IFC.IFCGuidKeyProxy getProxyAsIFCGuidKeyProxy()
		{
			return m_proxy;
		}

		#endregion //Helper_Methods
		
		#region Data_Members
		internal Autodesk.Revit.Proxy.DB.IFC.IFCGuidKeyProxy m_proxy = null;
		#endregion
		
		#region IDisposable_Methods
		 
		// IDisposable
		/// <summary>
		/// Performs tasks associated with freeing, releasing, or resetting unmanaged resources in this class.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Routes to DisposeManagedResources for Dispose and FinalizeUnmanagedResources for
			// finalization; only the first releases the proxy.
			if (disposing)
			{
				this.DisposeManagedResources();
			}
			else
			{
				this.FinalizeUnmanagedResources();
			}
		}
			
		#endregion
	}
}
