/*
 * Wraps a native IFC file owner for managed callers, either by owning its pointer or by reaching
 * it through a weak link kept in WeakPointerHolder. IFCFile.getNativeObject prefers the owned
 * pointer and falls back to the weak link, whose getValidPtr checks both the link and its target
 * before returning it. Dispose(true) destroys and deletes an owned object and then releases the
 * weak link. The Dispose(false) path instead passes an owned object to the discarded-objects
 * hospice, and only when GetRevitApplication returns non-null.
 */
namespace Autodesk.Revit {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::WeakPointerHolder                            --
   -----------------------------------------------------------------------------
   */
   internal class WeakPointerHolder : global::System.IDisposable {
      /// <summary>
      /// Weak link to the native file owner; null once released, which turns a repeated release
      /// into a no-op.
      /// </summary>
      private unsafe global::NativeWeakTarget* m_weakPtr;

      /// <summary>
      /// The finally clears the field even if ReleaseProxyLinkOptionalDelete throws, so a second
      /// call finds null and releases nothing.
      /// </summary>
      private unsafe void deleteWeakPointer () {
         try {
            global::NativeWeakTarget* weakPtr = m_weakPtr;
            if ( weakPtr != null ) {
               global::Module1.ReleaseProxyLinkOptionalDelete ( weakPtr, 1u );
            }
         } finally {
            m_weakPtr = null;
         }
      }

      [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose ( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Runs the same way whether or not disposing is set, since the weak link needs the same
         // release in both cases.
         deleteWeakPointer ();
      }

      // New Dispose pattern.
      public void Dispose () {
         Dispose ( true );
         global::System.GC.SuppressFinalize ( this );
      }

      /// <summary>
      /// Order matters: the weak link is validated before it is resolved, and the resolved target
      /// is validated before it is returned.
      /// </summary>
      internal unsafe global::IFCFileOwner* getValidPtr () {
         global::Module1.validateManagedInstance ( m_weakPtr );
         global::IFCFileOwner* proxyObject = ( global::IFCFileOwner* ) global::Module1.GetProxyLinkTarget ( ( global::ProxyLink* ) m_weakPtr );
         global::Module1.validateNativeInstance ( proxyObject );
         return proxyObject;
      }
   }
}

namespace Autodesk.Revit.DB.IFC {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCFile                            --
   -----------------------------------------------------------------------------
   */
   public class IFCFile : global::System.IDisposable {
      private readonly global::Autodesk.Revit.WeakPointerHolder m_wpRefObject;
      /// <summary>
      /// Non-null while this wrapper owns the native object; release code clears it, after which
      /// calls go to m_wpRefObject.
      /// </summary>
      private unsafe global::IFCFileOwner* m_pOwnedObject;

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Disposing destroys and then deletes the native object; otherwise it goes to the hospice
         // from GetRevitApplication, or is dropped when that returns null. Clearing the field
         // afterwards makes a second call do nothing.
         global::IFCFileOwner* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.DestroyIFCFileOwner ( @object );
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardIFCFileOwner ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      protected unsafe global::IFCFileOwner* getNativeObject () {
         // After release the owned pointer is null, so calls take the weak-link route and its
         // checks decide what the caller gets.
         global::IFCFileOwner* nativeObject = m_pOwnedObject;
         if ( nativeObject != null ) {
            return nativeObject;
         }
         return m_wpRefObject.getValidPtr ();
      }

      /// <summary>
      /// Same owned-then-weak fallback as getNativeObject, exposed to internal callers.
      /// </summary>
      internal unsafe global::IFCFileOwner* getNativeObjectAsIFCFileOwner () {
         return getNativeObject ();
      }

      [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose ( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         if ( disposing ) {
            // The finally disposes the weak link even if destroying the owned object throws; the
            // null-conditional covers a wrapper that has no weak link.
            try {
               DestroyObject ();
            } finally {
               m_wpRefObject?.Dispose ();
            }
         } else {
            FinalizeObject ();
         }
      }

      // New Dispose pattern.
      public void Dispose () {
         Dispose ( true );
         global::System.GC.SuppressFinalize ( this );
      }
   }
}
