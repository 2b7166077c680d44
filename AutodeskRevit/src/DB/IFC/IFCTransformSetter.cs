/*
 * Wraps a native IFCAPITmpTrfSetter, reached either through an owned pointer or through a
 * TransformSetterWeakRef. getNativeObject returns the owned pointer when it is set, and otherwise
 * returns the weak reference's validated target. Dispose releases the owned object and then
 * disposes the weak reference in a finally block. The finalizer releases only the owned object.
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
  /// Import Only - can be used to specify the desired transform of an underlay element in an IFC file.
  /// </summary>
  public class IFCTransformSetter : IDisposable
  {
    private readonly Autodesk.Revit.TransformSetterWeakRef m_wpRefObject;

    private unsafe global::IFCAPITmpTrfSetter* m_pOwnedObject;

    ~IFCTransformSetter()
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
    /// Dispose calls DestroyIFCAPITmpTrfSetter and then delete here. Finalizing passes the object
    /// through the application, and only when GetRevitApplication is non-null.
    /// </summary>
    protected virtual unsafe void ReleaseUnmanagedResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      global::IFCAPITmpTrfSetter* pIfcapiTmpTrfSetter = m_pOwnedObject;
      if (pIfcapiTmpTrfSetter != null)
      {
        if (disposing)
        {
          global::Module1.DestroyIFCAPITmpTrfSetter(pIfcapiTmpTrfSetter);
          global::Module1.delete(pIfcapiTmpTrfSetter);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCAPITmpTrfSetter(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCAPITmpTrfSetter* getNativeObject()
    {
      IFCAPITmpTrfSetter* pIFCAPITmpTrfSetter = m_pOwnedObject;
      if (pIFCAPITmpTrfSetter != null)
        return pIFCAPITmpTrfSetter;
      // On this path validateManagedInstance checks the link and validateNativeInstance checks the
      // resolved target before the pointer is returned.
      return this.m_wpRefObject.getValidPtr();
    }

    internal unsafe global::IFCAPITmpTrfSetter* getNativeObjectAsIFCAPITmpTrfSetter()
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
          // This has the same effect as ReleaseOnDispose, which only forwards true to this method.
          ReleaseUnmanagedResources(true);
        }
        finally
        {
          // This runs in finally, so the weak reference is disposed even if releasing the owned
          // object throws. It is skipped when no weak reference is set.
          this.m_wpRefObject?.Dispose();
        }
        return;
      }
      // The finalizer path never touches the weak reference, because that object is finalized on
      // its own.
      ReleaseUnmanagedResources(false);
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
