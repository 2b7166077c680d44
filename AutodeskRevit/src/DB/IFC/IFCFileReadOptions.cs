/*
 * Owns one native read-options object for IFCFileReadOptions. Construction rejects a null pointer.
 * Dispose(true) frees it through DestroyIFCFileReadOptions and delete, and Dispose(false) hands it
 * to the discarded-objects hospice when GetRevitApplication returns non-null. The pointer is
 * cleared afterwards, so repeated disposal does nothing.
 */
namespace Autodesk.Revit.DB.IFC {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCFileReadOptions                            --
   -----------------------------------------------------------------------------
   */
   public class IFCFileReadOptions : global::System.IDisposable {
      /// <summary>
      /// Null after release; getNativeObject then returns null, with no fallback.
      /// </summary>
      private unsafe global::IFCFileReadOptions* m_pOwnedObject;

      internal unsafe IFCFileReadOptions ( global::IFCFileReadOptions* @object ) {
         // The pointer is assigned first; a null one then throws ArgumentNullException naming
         // "object".
         m_pOwnedObject = @object;
         if ( @object == null ) {
            throw new global::Autodesk.Revit.Exceptions.ArgumentNullException ( new global::Autodesk.Revit.Exceptions.FunctionId ( "d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 1870, "Autodesk::Revit::DB::IFC::IFCFileReadOptions::IFCFileReadOptions" ), "object" );
         }
      }

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // The destroy call runs before delete on the disposing path; without an application the
         // non-disposing path only clears the field.
         global::IFCFileReadOptions* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.DestroyIFCFileReadOptions ( @object );
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardIFCFileReadOptions ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      protected unsafe global::IFCFileReadOptions* getNativeObject () {
         return m_pOwnedObject;
      }

      internal unsafe global::IFCFileReadOptions* getNativeObjectAsIFCFileReadOptions () {
         return m_pOwnedObject;
      }

      [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose ( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Each branch ends in ReleaseUnmanagedResources, with only the flag differing.
         if ( disposing ) {
            DestroyObject ();
         } else {
            FinalizeObject ();
         }
      }

      // New Dispose pattern.
      public void Dispose () {
         // Releasing first and then calling SuppressFinalize means finalization is skipped for an
         // already-released object.
         Dispose ( true );
         global::System.GC.SuppressFinalize ( this );
      }
   }
}
