/*
 * Holds a native ExporterIFCProxy link and releases it from Dispose or from the finalizer. Both
 * paths run deleteWeakPointer, which passes a non-null link to
 * ReleaseExporterIFCProxyLinkOptionalDelete and then clears the field.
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
  internal class ExporterIFCWeakRef : IDisposable
  {
    /// <summary>
    /// An internal weak pointer member.
    /// </summary>
    private unsafe ExporterIFCProxy* m_weakPtr;

    ~ExporterIFCWeakRef()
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
        ExporterIFCProxy* pLink = m_weakPtr;
        if (pLink != null)
          Module1.ReleaseExporterIFCProxyLinkOptionalDelete(pLink, 1U);
      }
      finally
      {
        // The field is cleared in finally, so the link is not passed to the release call a second
        // time even if that call throws. Later calls see null and skip it.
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
