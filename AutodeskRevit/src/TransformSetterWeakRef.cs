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
  internal class TransformSetterWeakRef : IDisposable
  {
    /// <summary>
    /// An internal weak pointer member.
    /// </summary>
    private unsafe TransformSetterProxy* m_weakPtr;

    ~TransformSetterWeakRef()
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

    /// <summary>
    /// Validates the weak link, resolves it with GetProxyLinkTarget, then validates the native
    /// result before returning it.
    /// </summary>
    internal unsafe IFCAPITmpTrfSetter* getValidPtr()
    {
      Module1.validateManagedInstance(m_weakPtr);
      IFCAPITmpTrfSetter* pNative = (IFCAPITmpTrfSetter*) Module1.GetProxyLinkTarget((ProxyLink*) m_weakPtr);
      Module1.validateNativeInstance(pNative);
      return pNative;
    }

    /// <summary>
    /// The finally always clears the field, so a failed release is not tried again.
    /// </summary>
    private unsafe void deleteWeakPointer()
    {
      try
      {
        TransformSetterProxy* pLink = m_weakPtr;
        // A null link means the link is already released, so nothing is done.
        if (pLink != null)
          Module1.ReleaseTransformSetterProxyLinkOptionalDelete(pLink, 1U);
      }
      finally
      {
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
  }
}
