/*
 * Holds a native ProductWrapperProxy link. getValidPtr resolves the link to an
 * IFCAPIProductWrapper pointer. Dispose or the finalizer release the link through
 * deleteWeakPointer, which calls ReleaseProductWrapperProxyLinkOptionalDelete for a non-null link
 * and then clears the field.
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
  internal class ProductWrapperWeakRef : IDisposable
  {
    /// <summary>
    /// An internal weak pointer member.
    /// </summary>
    private unsafe ProductWrapperProxy* m_weakPtr;

    ~ProductWrapperWeakRef()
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

    internal unsafe IFCAPIProductWrapper* getValidPtr()
    {
      // The call order is validateManagedInstance on the link, GetProxyLinkTarget to resolve it,
      // then validateNativeInstance on the result before the pointer is returned.
      Module1.validateManagedInstance(m_weakPtr);
      IFCAPIProductWrapper* pNative = (IFCAPIProductWrapper*) Module1.GetProxyLinkTarget((ProxyLink*) m_weakPtr);
      Module1.validateNativeInstance(pNative);
      return pNative;
    }

    private unsafe void deleteWeakPointer()
    {
      try
      {
        ProductWrapperProxy* pLink = m_weakPtr;
        if (pLink != null)
          Module1.ReleaseProductWrapperProxyLinkOptionalDelete(pLink, 1U);
      }
      finally
      {
        // The field is cleared in finally, so a throwing release still leaves null behind. A
        // repeat Dispose or the finalizer then skips the release.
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
