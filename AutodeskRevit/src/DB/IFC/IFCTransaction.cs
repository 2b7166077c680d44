/*
 * Owns a native IFCTransaction object and exposes its pointer to other wrapper code. The internal
 * constructor rejects null, and reads go through getNativeObject or
 * getNativeObjectAsIFCTransaction. The object is released once, from Dispose or from the
 * finalizer, via ReleaseUnmanagedResources, which clears the field afterward.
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
  /// Represents a potential transaction in the model.  It is an encapsulation of an IfcOwnerHistory entity.
  /// </summary>
  public class IFCTransaction : IDisposable
  {
    private unsafe global::IFCTransaction* m_pOwnedObject;

    internal unsafe IFCTransaction(global::IFCTransaction* pointer)
    {
      // The field is assigned before the null check. If the throw happens, the finalizer of the
      // partly built object still runs, sees null and does nothing.
      m_pOwnedObject = pointer;
      if (pointer == null)
        throw new global::Autodesk.Revit.Exceptions.ArgumentNullException(new global::Autodesk.Revit.Exceptions.FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 2327, "Autodesk::Revit::DB::IFC::IFCTransaction::IFCTransaction"), "object");
    }

    ~IFCTransaction()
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
    /// On Dispose the native object is freed here on the calling thread. On finalization it is
    /// passed to the application object, and only if GetRevitApplication returns one.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::IFCTransaction* pIfcTransaction = m_pOwnedObject;
      if (pIfcTransaction != null)
      {
        if (disposing)
        {
          // DestroyIFCTransaction runs on the still-valid pointer, and delete comes after it.
          global::Module1.DestroyIFCTransaction(pIfcTransaction);
          global::Module1.delete(pIfcTransaction);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCTransaction(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        // The field is cleared even when no application exists and nothing was released, so any
        // later call skips the block.
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCTransaction* getNativeObject()
    {
      // After release this returns null, with no fallback.
      return m_pOwnedObject;
    }

    internal unsafe global::IFCTransaction* getNativeObjectAsIFCTransaction()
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
      // After Dispose the finalizer is suppressed, so the discard path never runs for a disposed
      // object.
      System.GC.SuppressFinalize(this);
    }
  }
}
