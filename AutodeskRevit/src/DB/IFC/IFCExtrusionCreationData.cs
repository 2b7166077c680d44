/*
 * Wraps a native IFCExportBodyParams object, owned from construction until release. The internal
 * constructor refuses null and the getters return the pointer unchanged. Dispose or the finalizer
 * clear it through ReleaseUnmanagedResources, which picks the freeing path from the disposing
 * flag.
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
  /// A helper class containing extrusion creation data.
  /// </summary>
  public class IFCExtrusionCreationData : IDisposable
  {
    private unsafe global::IFCExportBodyParams* m_pOwnedObject;

    internal unsafe IFCExtrusionCreationData(global::IFCExportBodyParams* pointer)
    {
      // The field is set before the null check. If construction throws, the finalizer still runs
      // on the object, finds null and does nothing.
      m_pOwnedObject = pointer;
      if (pointer == null)
        throw new global::Autodesk.Revit.Exceptions.ArgumentNullException(new global::Autodesk.Revit.Exceptions.FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIExporterIFC.cpp", 473, "Autodesk::Revit::DB::IFC::IFCExtrusionCreationData::IFCExtrusionCreationData"), "object");
    }

    ~IFCExtrusionCreationData()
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
    /// Dispose runs DestroyIFCExportBodyParams and then delete on the calling thread. Finalization
    /// instead passes the object through the application, and skips that when GetRevitApplication
    /// returns null.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::IFCExportBodyParams* pIfcExportBodyParams = m_pOwnedObject;
      if (pIfcExportBodyParams != null)
      {
        if (disposing)
        {
          // DestroyIFCExportBodyParams is called while the pointer is still valid, and delete
          // comes last.
          global::Module1.DestroyIFCExportBodyParams(pIfcExportBodyParams);
          global::Module1.delete(pIfcExportBodyParams);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCExportBodyParams(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        // The field is cleared on every path through this block, so a repeat Dispose or a late
        // finalizer finds null and returns.
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCExportBodyParams* getNativeObject()
    {
      // There is no weak-reference fallback, so after release callers get null.
      return m_pOwnedObject;
    }

    internal unsafe global::IFCExportBodyParams* getNativeObjectAsIFCExportBodyParams()
    {
      return getNativeObject();
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // The flag is true from Dispose() and false from the finalizer, and it selects which release
      // path runs.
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
      System.GC.SuppressFinalize(this);
    }
  }
}
