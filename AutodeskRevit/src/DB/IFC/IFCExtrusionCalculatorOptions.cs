/*
 * Owns a native CanExportExtrusionInfo object behind a managed IDisposable. The internal
 * constructor stores a non-null pointer, and the two getters hand that same pointer to other
 * wrapper code. Dispose or the finalizer release it through ReleaseUnmanagedResources, which
 * clears the field so it is released at most once.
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
  /// A helper class containing options for IFC extrusion auto-calculation.
  /// </summary>
  public class IFCExtrusionCalculatorOptions : IDisposable
  {
    private unsafe global::CanExportExtrusionInfo* m_pOwnedObject;

    internal unsafe IFCExtrusionCalculatorOptions(global::CanExportExtrusionInfo* pointer)
    {
      // The pointer is stored before the null check. If the throw happens, the finalizer of the
      // partly built object still runs, sees null and does nothing.
      m_pOwnedObject = pointer;
      if (pointer == null)
        throw new global::Autodesk.Revit.Exceptions.ArgumentNullException(new global::Autodesk.Revit.Exceptions.FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIfcExtrusion.cpp", 309, "Autodesk::Revit::DB::IFC::IFCExtrusionCalculatorOptions::IFCExtrusionCalculatorOptions"), "object");
    }

    ~IFCExtrusionCalculatorOptions()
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
      global::CanExportExtrusionInfo* pCanExportExtrusionInfo = m_pOwnedObject;
      if (pCanExportExtrusionInfo != null)
      {
        if (disposing)
        {
          // Only delete runs on this path. Unlike most wrappers in this document, no Destroy call
          // comes before it.
          global::Module1.delete(pCanExportExtrusionInfo);
        }
        else
        {
          // The finalizer path releases through the application, and only when GetRevitApplication
          // returns one.
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardCanExportExtrusionInfo(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        // The field is cleared whether or not a release happened, so a repeat Dispose finds null
        // and skips the block.
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::CanExportExtrusionInfo* getNativeObject()
    {
      // After release this returns null rather than throwing.
      return m_pOwnedObject;
    }

    internal unsafe global::CanExportExtrusionInfo* getNativeObjectAsCanExportExtrusionInfo()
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
      // Suppressing finalization after Dispose keeps the finalizer from running a second pass that
      // would find null anyway.
      System.GC.SuppressFinalize(this);
    }
  }
}
