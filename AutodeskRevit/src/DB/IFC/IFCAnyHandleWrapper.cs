/*
 * Wraps a native IFC handle and gives it value equality: two wrappers are equal when
 * IFCAnyHandleEquals says their native handles are, not only when they are the same managed
 * object. The == and != operators settle null cases themselves, Equals reuses ==, and GetHashCode
 * returns Id. The native handle is owned like in the other wrappers: Dispose(true) deletes it, and
 * Dispose(false) uses the hospice.
 */
namespace Autodesk.Revit.DB.IFC {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCAnyHandle                            --
   -----------------------------------------------------------------------------
   */
   public partial class IFCAnyHandle : global::System.IDisposable {
      private unsafe global::IFCAnyHandle* m_pOwnedObject;

      internal unsafe IFCAnyHandle ( global::IFCAnyHandle* @object ) {
         // A null pointer is stored and then rejected with ArgumentNullException, leaving the
         // field null.
         m_pOwnedObject = @object;
         if ( @object == null ) {
            throw new global::Autodesk.Revit.Exceptions.ArgumentNullException ( new global::Autodesk.Revit.Exceptions.FunctionId ( "d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 891, "Autodesk::Revit::DB::IFC::IFCAnyHandle::IFCAnyHandle" ), "object" );
         }
      }

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Disposing only deletes the handle. Otherwise it goes to the hospice, or is dropped if
         // GetRevitApplication returns null, and the field is cleared either way.
         global::IFCAnyHandle* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardIFCAnyHandle ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      [return: global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )]
      public static unsafe bool operator == ( IFCAnyHandle first, IFCAnyHandle second ) {
         // The object casts compare references, so these null checks do not call this operator
         // again. Example: null == null is true, h == null is false, and only two non-null
         // wrappers reach IFCAnyHandleEquals.
         if ( null == ( object ) first ) {
            return null == ( object ) second;
         }
         if ( null == ( object ) second ) {
            return false;
         }
         return global::Module1.IFCAnyHandleEquals ( first.getNativeObjectAsIFCAnyHandle (), second.getNativeObjectAsIFCAnyHandle () );
      }

      [return: global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )]
      public static unsafe bool operator != ( IFCAnyHandle first, IFCAnyHandle second ) {
         // Mirrors ==: null != null is false and h != null is true; otherwise the native equality
         // result is negated.
         if ( null == ( object ) first ) {
            return null != ( object ) second;
         }
         if ( null == ( object ) second ) {
            return true;
         }
         return !global::Module1.IFCAnyHandleEquals ( first.getNativeObjectAsIFCAnyHandle (), second.getNativeObjectAsIFCAnyHandle () );
      }

      [return: global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )]
      public override unsafe bool Equals ( object obj ) {
         // Null, or any object that is not an IFCAnyHandle, gives false; otherwise the result
         // matches ==.
         if ( null == obj ) {
            return false;
         }
         IFCAnyHandle o = obj as IFCAnyHandle;
         if ( null == ( object ) o ) {
            return false;
         }
         return this == o;
      }

      public override int GetHashCode () {
         // Hashing uses Id, so handles that IFCAnyHandleEquals treats as equal must share an Id
         // for hashing to stay consistent with Equals.
         return Id;
      }

      protected unsafe global::IFCAnyHandle* getNativeObject () {
         return m_pOwnedObject;
      }

      internal unsafe global::IFCAnyHandle* getNativeObjectAsIFCAnyHandle () {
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
