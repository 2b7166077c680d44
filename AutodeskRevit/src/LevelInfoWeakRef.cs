/*
 * Holds a native LevelInfoProxy link. getValidPtr resolves the link to the level-info object it
 * points at. Dispose or the finalizer release the link once through deleteWeakPointer, which calls
 * ReleaseLevelInfoProxyLinkOptionalDelete for a non-null link and then clears the field.
 */
using System;
using Autodesk.Revit;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Attributes;
namespace Autodesk.Revit
{
  /// <summary>
  /// Weak pointer to a wrapper class, internal only.
  /// </summary>
  internal class LevelInfoWeakRef : IDisposable
  {
    /// <summary>
    /// An internal weak pointer member.
    /// </summary>
    private unsafe LevelInfoProxy* m_weakPtr;

    ~LevelInfoWeakRef()
    {
      Dispose(false);
    }

    private void DeleteOnDispose()
    {
      deleteWeakPointer();
    }

    private void DeleteOnFinalize()
    {
      deleteWeakPointer();
    }

    private unsafe void deleteWeakPointer()
    {
      try
      {
        LevelInfoProxy* pLink = m_weakPtr;
        if (pLink != null)
          Module1.ReleaseLevelInfoProxyLinkOptionalDelete(pLink, 1U);
      }
      finally
      {
        // The field is cleared in finally even if the release call throws, so a later call skips
        // it.
        m_weakPtr = null;
      }
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        DeleteOnDispose();
      }
      else
      {
        DeleteOnFinalize();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    internal unsafe IFCLevelInfo* getValidPtr()
    {
      // The link is checked with validateManagedInstance, resolved with GetProxyLinkTarget, and
      // the result is checked with validateNativeInstance. IFCLevelInfo.getNativeObject relies on
      // this when it owns no pointer.
      Module1.validateManagedInstance(m_weakPtr);
      IFCLevelInfo* pNative = (IFCLevelInfo*) Module1.GetProxyLinkTarget((ProxyLink*) m_weakPtr);
      Module1.validateNativeInstance(pNative);
      return pNative;
    }
  }
}
