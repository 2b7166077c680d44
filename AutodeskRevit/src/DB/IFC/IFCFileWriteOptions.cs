/*
 * Owns one native write-options object for IFCFileWriteOptions. A null pointer is refused at
 * construction. Dispose(true) destroys and deletes the object. Dispose(false) passes it to the
 * discarded-objects hospice when GetRevitApplication returns non-null. Clearing the pointer
 * afterwards makes a second release a no-op.
 */
namespace Autodesk.Revit.DB.IFC {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCFileWriteOptions                            --
   -----------------------------------------------------------------------------
   */
   public class IFCFileWriteOptions : global::System.IDisposable {
      /// <summary>
      /// Null once released; getNativeObject then hands callers null, since no other source is
      /// tried.
      /// </summary>
      private unsafe global::IFCFileWriteOptions* m_pOwnedObject;

      internal unsafe IFCFileWriteOptions ( global::IFCFileWriteOptions* @object ) {
         // Assigned before the check, so a null pointer raises ArgumentNullException naming
         // "object".
         m_pOwnedObject = @object;
         if ( @object == null ) {
            throw new global::Autodesk.Revit.Exceptions.ArgumentNullException ( new global::Autodesk.Revit.Exceptions.FunctionId ( "d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 1694, "Autodesk::Revit::DB::IFC::IFCFileWriteOptions::IFCFileWriteOptions" ), "object" );
         }
      }

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Disposing calls DestroyIFCFileWriteOptions and then delete; the other path uses the
         // hospice only while an application exists.
         global::IFCFileWriteOptions* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.DestroyIFCFileWriteOptions ( @object );
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardIFCFileWriteOptions ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      protected unsafe global::IFCFileWriteOptions* getNativeObject () {
         return m_pOwnedObject;
      }

      internal unsafe global::IFCFileWriteOptions* getNativeObjectAsIFCFileWriteOptions () {
         return m_pOwnedObject;
      }

      [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose ( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Both branches lead to ReleaseUnmanagedResources; the flag alone selects immediate
         // freeing or the hospice.
         if ( disposing ) {
            DestroyObject ();
         } else {
            FinalizeObject ();
         }
      }

      // New Dispose pattern.
      public void Dispose () {
         // SuppressFinalize follows the release, so finalization is skipped once the pointer is
         // gone.
         Dispose ( true );
         global::System.GC.SuppressFinalize ( this );
      }
   }
}
