/*
 * Wraps a native aggregate and its iterator so managed code can walk the aggregate with foreach or
 * index into it. IFCAggregate gets each iterator from GetIFCAggregateIteratorInternal and hands it
 * a back-reference to itself. That reference keeps the aggregate reachable, and so not finalized,
 * while the iterator is still in use. Each class owns one native pointer and frees it the same
 * way: Dispose(true) frees it at once, and Dispose(false) passes it to the discarded-objects
 * hospice when GetRevitApplication returns non-null. Either way the field is then cleared.
 */
using global::System.Collections;
using global::System.Collections.Generic;

namespace Autodesk.Revit.DB.IFC {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCAggregateIterator                            --
   -----------------------------------------------------------------------------
   */
   public partial class IFCAggregateIterator : global::System.Collections.Generic.IEnumerator<IFCData> {
      /// <summary>
      /// Keeps the parent aggregate reachable for as long as this iterator is, so the garbage
      /// collector cannot finalize the aggregate in the middle of a walk.
      /// </summary>
      private IFCAggregate m_referenceToIFCAggregate;
      private unsafe global::IFCAggregateIterator* m_pOwnedObject;

      internal unsafe IFCAggregateIterator ( global::IFCAggregateIterator* @object ) {
         // The pointer is stored before the null check, so a null argument throws
         // ArgumentNullException naming "object" and leaves the field null.
         m_pOwnedObject = @object;
         if ( @object == null ) {
            throw new global::Autodesk.Revit.Exceptions.ArgumentNullException ( new global::Autodesk.Revit.Exceptions.FunctionId ( "d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 628, "Autodesk::Revit::DB::IFC::IFCAggregateIterator::IFCAggregateIterator" ), "object" );
         }
      }

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Disposing calls DestroyIFCAggregateIterator before delete; the other path hands the
         // pointer to the hospice, or drops it when GetRevitApplication returns null. Clearing the
         // field makes a repeated call a no-op.
         global::IFCAggregateIterator* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.DestroyIFCAggregateIterator ( @object );
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardIFCAggregateIterator ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      public virtual IFCData Current {
         get {
            // Each read calls GetCurrent; no value is cached in this wrapper.
            return GetCurrent ();
         }
      }

      object global::System.Collections.IEnumerator.Current {
         get {
            // Forwards to the typed Current so the generic and non-generic interfaces read the
            // value the same way.
            return Current;
         }
      }

      internal void SetReferenceToIFCAggregate ( IFCAggregate refToIFCAggregate ) {
         // Called by IFCAggregate right after it creates the iterator; a later call replaces the
         // stored reference.
         m_referenceToIFCAggregate = refToIFCAggregate;
      }

      protected unsafe global::IFCAggregateIterator* getNativeObject () {
         return m_pOwnedObject;
      }

      internal unsafe global::IFCAggregateIterator* getNativeObjectAsIFCAggregateIterator () {
         return m_pOwnedObject;
      }

      [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose ( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         if ( disposing ) {
            DestroyObject ();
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
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCAggregate                            --
   -----------------------------------------------------------------------------
   */
   public partial class IFCAggregate : global::System.Collections.Generic.IEnumerable<IFCData>, global::System.IDisposable {
      private unsafe global::IFCAggregate* m_pOwnedObject;

      internal unsafe IFCAggregate ( global::IFCAggregate* @object ) {
         // Same rule as the iterator: the field is set first, then a null pointer throws
         // ArgumentNullException.
         m_pOwnedObject = @object;
         if ( @object == null ) {
            throw new global::Autodesk.Revit.Exceptions.ArgumentNullException ( new global::Autodesk.Revit.Exceptions.FunctionId ( "d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 730, "Autodesk::Revit::DB::IFC::IFCAggregate::IFCAggregate" ), "object" );
         }
      }

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Unlike the iterator, the disposing path only deletes the native aggregate, with no
         // separate destroy call before it.
         global::IFCAggregate* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardIFCAggregate ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      internal virtual global::System.Collections.IEnumerator GetBasicIEnumerator () {
         // Virtual hook so the non-generic GetEnumerator follows any override of the generic one.
         return GetEnumerator ();
      }

      global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator () {
         return this.GetBasicIEnumerator ();
      }

      public virtual global::System.Collections.Generic.IEnumerator<IFCData> GetEnumerator () {
         // Each call creates a new iterator that owns its own native pointer; foreach disposes it
         // when the loop ends, and other callers must dispose it themselves.
         IFCAggregateIterator iterator = GetIFCAggregateIteratorInternal ();
         iterator.SetReferenceToIFCAggregate ( this );
         return iterator;
      }

      public IFCAggregateIterator GetIFCAggregateIterator () {
         // Same steps as GetEnumerator, but typed as IFCAggregateIterator so callers can reach
         // that class's own members.
         IFCAggregateIterator iterator = GetIFCAggregateIteratorInternal ();
         iterator.SetReferenceToIFCAggregate ( this );
         return iterator;
      }

      public IFCData this [ int index ] {
         get {
            // Nothing is range-checked here; the index goes straight to GetEDMSelect.
            return GetEDMSelect ( index );
         }
      }

      protected unsafe global::IFCAggregate* getNativeObject () {
         return m_pOwnedObject;
      }

      internal unsafe global::IFCAggregate* getNativeObjectAsIFCAggregate () {
         return m_pOwnedObject;
      }

      [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose ( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         if ( disposing ) {
            DestroyObject ();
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
