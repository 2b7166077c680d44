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
  /// An intermediate class that contains information that can be used to help create IFC extrusions in IFC GUID generation.
  /// </summary>
  public class IFCExtrusionData : IDisposable
  {
    /// <summary>
    /// Owned native object, null after release.
    /// </summary>
    private unsafe global::IFCExtrusionData* m_pOwnedObject;

    internal unsafe IFCExtrusionData(global::IFCExtrusionData* pointer)
    {
      // The pointer is stored before validation. A null pointer always throws, so no wrapper is
      // built around null.
      m_pOwnedObject = pointer;
      if (pointer == null)
        throw new global::Autodesk.Revit.Exceptions.ArgumentNullException(new global::Autodesk.Revit.Exceptions.FunctionId("d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIfcExtrusion.cpp", 41, "Autodesk::Revit::DB::IFC::IFCExtrusionData::IFCExtrusionData"), "object");
    }

    ~IFCExtrusionData()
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
    /// Dispose frees the object on the calling thread. The finalizer instead passes it through the
    /// application and skips the release when GetRevitApplication returns null.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::IFCExtrusionData* pIfcExtrusionData = m_pOwnedObject;
      if (pIfcExtrusionData != null)
      {
        if (disposing)
        {
          global::Module1.DestroyIFCExtrusionData(pIfcExtrusionData);
          global::Module1.delete(pIfcExtrusionData);
        }
        else
        {
          // Finalizers can run after the application is gone, so the native handoff happens only
          // while GetRevitApplication is non-null.
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCExtrusionData(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        // Cleared in every branch, so any release after the first does nothing.
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCExtrusionData* getNativeObject()
    {
      return m_pOwnedObject;
    }

    internal unsafe global::IFCExtrusionData* getNativeObjectAsIFCExtrusionData()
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
      System.GC.SuppressFinalize(this);
    }
  }
}
