/*
 * Owns a native connected-wall data object for managed callers. The internal constructor stores
 * the pointer and rejects null, and the two getters return it unchanged. Dispose or the finalizer
 * release it through ReleaseUnmanagedResources, which then leaves the field null.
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
  /// An intermediate class that contains information for connected walls in IFC export.
  /// </summary>
  public class IFCConnectedWallData : IDisposable
  {
    private unsafe global::IFCConnectedWallData* m_pOwnedObject;

    internal unsafe IFCConnectedWallData(global::IFCConnectedWallData* pointer)
    {
      // The field is assigned before the null check. If the exception is thrown, the finalizer of
      // the half-built object still runs, finds null and does nothing.
      m_pOwnedObject = pointer;
      if (pointer == null)
        throw new global::Autodesk.Revit.Exceptions.ArgumentNullException(new global::Autodesk.Revit.Exceptions.FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIExporterIFC.cpp", 1385, "Autodesk::Revit::DB::IFC::IFCConnectedWallData::IFCConnectedWallData"), "object");
    }

    ~IFCConnectedWallData()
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
    /// Disposing calls DestroyIFCConnectedWallData and then delete here. Finalizing passes the
    /// object through the application, and only if GetRevitApplication returns one.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::IFCConnectedWallData* pIfcConnectedWallData = m_pOwnedObject;
      if (pIfcConnectedWallData != null)
      {
        if (disposing)
        {
          global::Module1.DestroyIFCConnectedWallData(pIfcConnectedWallData);
          global::Module1.delete(pIfcConnectedWallData);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCConnectedWallData(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        // Clearing the field turns a second Dispose into a no-op. On the finalizer path with no
        // application, the pointer is dropped without any release call.
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCConnectedWallData* getNativeObject()
    {
      // There is no weak-reference fallback, so after release this returns null.
      return m_pOwnedObject;
    }

    internal unsafe global::IFCConnectedWallData* getNativeObjectAsIFCConnectedWallData()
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
      // Suppressing finalization after disposal skips the finalizer, which would find the field
      // null anyway.
      System.GC.SuppressFinalize(this);
    }
  }
}
