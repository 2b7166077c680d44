/*
 * Wraps a native IFCAPITypeInfo object. The class is marked Obsolete, so code that uses it gets a
 * compiler warning with the attribute's message. The internal constructor rejects a null pointer,
 * and the getters return the stored pointer. Dispose or the finalizer release the pointer once
 * through ReleaseUnmanagedResources.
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
  /// <summary>
  /// Deprecated.
  /// </summary>
  [Obsolete("This class is no longer needed by native or .NET code.")]
  public class IFCTypeInfo : IDisposable
  {
    private unsafe global::IFCAPITypeInfo* m_pOwnedObject;

    internal unsafe IFCTypeInfo(global::IFCAPITypeInfo* pointer)
    {
      // The field is set before the null check. When construction throws, the finalizer still
      // runs, finds null and does nothing.
      m_pOwnedObject = pointer;
      if (pointer == null)
        throw new global::Autodesk.Revit.Exceptions.ArgumentNullException(new global::Autodesk.Revit.Exceptions.FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIExporterIFC.cpp", 51, "Autodesk::Revit::DB::IFC::IFCTypeInfo::IFCTypeInfo"), "object");
    }

    ~IFCTypeInfo()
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
    /// Disposing calls DestroyIFCAPITypeInfo and then deletes on this thread. Finalizing passes the
    /// object through the application only if GetRevitApplication is non-null.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::IFCAPITypeInfo* pIfcapiTypeInfo = m_pOwnedObject;
      if (pIfcapiTypeInfo != null)
      {
        if (disposing)
        {
          global::Module1.DestroyIFCAPITypeInfo(pIfcapiTypeInfo);
          global::Module1.delete(pIfcapiTypeInfo);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCAPITypeInfo(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        // The field is cleared even on the finalizer path with no application, where nothing was
        // released, so every later call skips the block.
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCAPITypeInfo* getNativeObject()
    {
      // This returns null after release, with no fallback.
      return m_pOwnedObject;
    }

    internal unsafe global::IFCAPITypeInfo* getNativeObjectAsIFCAPITypeInfo()
    {
      return getNativeObject();
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        ReleaseOnDispose();
        return;
      }
      ReleaseOnFinalize();
    }

    public void Dispose()
    {
      Dispose(true);
      // Suppressing finalization after disposal keeps the finalizer from making a second, empty
      // pass.
      System.GC.SuppressFinalize(this);
    }
  }
}
