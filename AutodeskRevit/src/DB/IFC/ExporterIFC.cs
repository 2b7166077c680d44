/*
 * Wraps a native exporter object for managed code, holding either a pointer it owns or a weak
 * reference it can resolve instead. getNativeObject returns the owned pointer when it is set and
 * falls back to the weak reference only when that pointer is null. Dispose frees the owned object
 * on the calling thread and then disposes the weak reference. The finalizer passes the owned
 * pointer, via GetDiscardedObjectsHospice, to DiscardExporterIFC.
 */
using System;
using Autodesk.Revit;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.IFC;
namespace Autodesk.Revit.DB.IFC
{
  public class ExporterIFC : IDisposable
  {
    private readonly Autodesk.Revit.ExporterIFCWeakRef m_wpRefObject;
    private unsafe global::ExporterIFC* m_pOwnedObject;

    ~ExporterIFC()
    {
      Dispose(false);
    }

    private void ReleaseOnDispose()
    {
      ReleaseUnmanagedResources(true);
    }

    private void ReleaseOnFinalize()
    {
      ReleaseUnmanagedResources(false);
    }

    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::ExporterIFC* pExporterIfc = m_pOwnedObject;
      if (pExporterIfc != null)
      {
        if (disposing)
        {
          global::Module1.DestroyExporterIFC(pExporterIfc);
          global::Module1.delete(pExporterIfc);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardExporterIFC(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        // The field is cleared on both paths, so a later Dispose or finalizer finds null and skips
        // the block. With no application, the pointer is cleared without any release call.
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::ExporterIFC* getNativeObject()
    {
      global::ExporterIFC* pExporterIFC = m_pOwnedObject;
      if (pExporterIFC != null)
        return pExporterIFC;
      return this.m_wpRefObject.getValidPtr();
    }

    internal unsafe global::ExporterIFC* getNativeObjectAsExporterIFC()
    {
      return getNativeObject();
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        try
        {
          ReleaseOnDispose();
        }
        finally
        {
          // This runs in finally, so the weak reference is disposed even if the native release
          // throws. The null-conditional skips it when no weak reference was set.
          this.m_wpRefObject?.Dispose();
        }
        return;
      }
      ReleaseOnFinalize();
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
