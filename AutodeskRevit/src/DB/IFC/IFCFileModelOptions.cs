/*
 * Owns one native model-options object for IFCFileModelOptions. A non-null pointer is required at
 * construction. Dispose(true) destroys and deletes it, and Dispose(false) hands it to the
 * discarded-objects hospice when GetRevitApplication returns non-null. The pointer is cleared
 * after either path, so a second call does nothing.
 */
namespace Autodesk.Revit.DB.IFC {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCFileModelOptions                            --
   -----------------------------------------------------------------------------
   */
   public class IFCFileModelOptions : global::System.IDisposable {
      /// <summary>
      /// Null after release; getNativeObject then returns null, since this class has no weak-link
      /// fallback.
      /// </summary>
      private unsafe global::IFCFileModelOptions* m_pOwnedObject;

      internal unsafe IFCFileModelOptions ( global::IFCFileModelOptions* @object ) {
         // Stored before the check, so a null pointer throws ArgumentNullException naming
         // "object".
         m_pOwnedObject = @object;
         if ( @object == null ) {
            throw new global::Autodesk.Revit.Exceptions.ArgumentNullException ( new global::Autodesk.Revit.Exceptions.FunctionId ( "d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 1481, "Autodesk::Revit::DB::IFC::IFCFileModelOptions::IFCFileModelOptions" ), "object" );
         }
      }

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // The hospice path runs only when GetRevitApplication returns non-null; with no
         // application the pointer is just cleared.
         global::IFCFileModelOptions* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.DestroyIFCFileModelOptions ( @object );
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardIFCFileModelOptions ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      protected unsafe global::IFCFileModelOptions* getNativeObject () {
         return m_pOwnedObject;
      }

      internal unsafe global::IFCFileModelOptions* getNativeObjectAsIFCFileModelOptions () {
         return m_pOwnedObject;
      }

      [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose ( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Both branches end in ReleaseUnmanagedResources; only the disposing flag differs.
         if ( disposing ) {
            DestroyObject ();
         } else {
            FinalizeObject ();
         }
      }

      // New Dispose pattern.
      public void Dispose () {
         // SuppressFinalize comes after the release, so finalization is skipped once the pointer
         // has already been released.
         Dispose ( true );
         global::System.GC.SuppressFinalize ( this );
      }
   }
}
