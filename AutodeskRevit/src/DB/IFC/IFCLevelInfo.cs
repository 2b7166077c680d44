/*
 * Wraps a native level-info object, reached either through a pointer this wrapper owns or through
 * a LevelInfoWeakRef. getNativeObject returns the owned pointer when it is set, and otherwise asks
 * the weak reference for a validated pointer. Dispose frees the owned object and then disposes the
 * weak reference in a finally block. The finalizer only passes on the owned pointer.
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
  /// An intermediate class that carries information about a Level between the Revit and IFC worlds.
  /// </summary>
  public class IFCLevelInfo : IDisposable
  {
    private readonly Autodesk.Revit.LevelInfoWeakRef m_wpRefObject;

    private unsafe global::IFCLevelInfo* m_pOwnedObject;

    ~IFCLevelInfo()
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
      global::IFCLevelInfo* pIfcLevelInfo = m_pOwnedObject;
      if (pIfcLevelInfo != null)
      {
        if (disposing)
        {
          global::Module1.DestroyIFCLevelInfo(pIfcLevelInfo);
          global::Module1.delete(pIfcLevelInfo);
        }
        else
        {
          if (global::Module1.GetRevitApplication() != null)
          {
            global::Module1.DiscardIFCLevelInfo(global::Module1.GetDiscardedObjectsHospice(global::Module1.GetRevitApplication()), m_pOwnedObject);
          }
        }
        m_pOwnedObject = null;
      }
    }

    protected unsafe global::IFCLevelInfo* getNativeObject()
    {
      global::IFCLevelInfo* pIFCLevelInfo = m_pOwnedObject;
      if (pIFCLevelInfo != null)
        return pIFCLevelInfo;
      // This is reached when nothing is owned, including after release.
      // LevelInfoWeakRef.getValidPtr validates its link and the resolved target before returning
      // it.
      return this.m_wpRefObject.getValidPtr();
    }

    internal unsafe global::IFCLevelInfo* getNativeObjectAsIFCLevelInfo()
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
          // This runs in finally so the weak reference is released even if freeing the owned
          // object throws. It is skipped when no weak reference is set.
          this.m_wpRefObject?.Dispose();
        }
        return;
      }
      // The finalizer leaves the weak reference alone, because that object has a finalizer of its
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
