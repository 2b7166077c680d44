/*
 * Holds a native ImporterIFCProxy link and releases it from Dispose or from the finalizer. Both
 * paths run deleteWeakPointer, which passes a non-null link to
 * ReleaseImporterIFCProxyLinkOptionalDelete and then clears the field.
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
  internal class ImporterIFCWeakRef : IDisposable
  {
    /// <summary>
    /// An internal weak pointer member.
    /// </summary>
    private unsafe ImporterIFCProxy* m_weakPtr;

    ~ImporterIFCWeakRef()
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
        ImporterIFCProxy* pLink = m_weakPtr;
        if (pLink != null)
          Module1.ReleaseImporterIFCProxyLinkOptionalDelete(pLink, 1U);
      }
      finally
      {
        // The field is cleared in finally, so a throwing release call still leaves null behind. A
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
