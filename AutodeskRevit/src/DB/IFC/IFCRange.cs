/*
 * Holds a native IFCRange pointer for managed code and controls its lifetime. The internal
 * constructor requires a non-null pointer, and the getters return it unchanged while it is owned.
 * Dispose or the finalizer release it through ReleaseUnmanagedResources and then null the field so
 * later calls do nothing.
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
  /// A helper class containing a range of overlapping IFC parameters.
  /// </summary>
  public class IFCRange : IDisposable
  {
    private unsafe global::IFCRange* m_pOwnedObject;

    internal unsafe IFCRange(global::IFCRange* pointer)
    {
      // The pointer is stored before the null check. When the exception is thrown, the object's
      // finalizer still runs later, sees null and skips the release.
      m_pOwnedObject = pointer;
      if (pointer == null)
        throw new global::Autodesk.Revit.Exceptions.ArgumentNullException(new global::Autodesk.Revit.Exceptions.FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIExporterIFCAPI.cpp", 94, "Autodesk::Revit::DB::IFC::IFCRange::IFCRange"), "object");
    }

    ~IFCRange()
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
    /// Dispose only deletes here, with no separate call before delete. The finalizer passes the
    /// object to the application if GetRevitApplication returns one.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::IFCRange* pIfcRange = m_pOwnedObject;
      if (pIfcRange != null)
      {
        if (disposing)
        {
          global::Module1.delete(pIfcRange);
        }
        else
        {
          // GetRevitApplication is called twice: once for this check and again to reach
          // GetDiscardedObjectsHospice.
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCRange(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCRange* getNativeObject()
    {
      // There is no weak-reference fallback, so this returns null after release.
      return m_pOwnedObject;
    }

    internal unsafe global::IFCRange* getNativeObjectAsIFCRange()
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
      // Suppressing finalization after Dispose avoids a second, empty pass through the finalizer.
      System.GC.SuppressFinalize(this);
    }
  }
}
