/*
 * Wraps a native importer object, reached through a pointer it owns or, failing that, through an
 * ImporterIFCWeakRef. getNativeObject checks the owned pointer first and uses the weak reference
 * only when that pointer is null. Dispose frees the owned object and then disposes the weak
 * reference in a finally block. The finalizer passes on only the owned pointer and leaves the weak
 * reference to its own finalizer.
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
  public class ImporterIFC : IDisposable
  {
    private readonly Autodesk.Revit.ImporterIFCWeakRef m_wpRefObject;
    private unsafe global::ImporterIFC* m_pOwnedObject;

    ~ImporterIFC()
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

    /// <summary>
    /// Releases only the owned object. Dispose frees it here, and the finalizer hands it over only
    /// while GetRevitApplication is non-null.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::ImporterIFC* pImporterIfc = m_pOwnedObject;
      if (pImporterIfc != null)
      {
        if (disposing)
        {
          global::Module1.DestroyImporterIFC(pImporterIfc);
          global::Module1.delete(pImporterIfc);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardImporterIFC(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::ImporterIFC* getNativeObject()
    {
      global::ImporterIFC* pImporterIFC = m_pOwnedObject;
      if (pImporterIFC != null)
        return pImporterIFC;
      // This is reached whenever nothing is owned, including after the owned object has been
      // released.
      return this.m_wpRefObject.getValidPtr();
    }

    internal unsafe global::ImporterIFC* getNativeObjectAsImporterIFC()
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
          // This runs in finally, so the weak reference is released even if freeing the owned
          // object throws. The null-conditional skips it when no weak reference is set.
          this.m_wpRefObject?.Dispose();
        }
        return;
      }
      // No weak-reference cleanup happens here, because ImporterIFCWeakRef has a finalizer of its
      // own.
      ReleaseOnFinalize();
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
