/*
 * Wraps a native EDMSelect value as IFCData and gives it value equality. The == operator and
 * Equals go through EDMSelectEquals, and GetHashCode goes through EDMSelectHashCode, so both rules
 * live on the native side. Null operands are settled in managed code before any native call. The
 * wrapper owns the native value: Dispose(true) destroys and deletes it at once, and Dispose(false)
 * passes it to the hospice when GetRevitApplication returns non-null.
 */
namespace Autodesk.Revit.DB.IFC {
   /*
   -----------------------------------------------------------------------------
   --                          Autodesk::Revit::DB::IFC::IFCData                            --
   -----------------------------------------------------------------------------
   */
   public class IFCData : global::System.IDisposable {
      private unsafe global::EDMSelect* m_pOwnedObject;

      internal unsafe IFCData ( global::EDMSelect* @object ) {
         // The field is set before the check, so a null pointer throws ArgumentNullException
         // naming "object" and leaves the field null.
         m_pOwnedObject = @object;
         if ( @object == null ) {
            throw new global::Autodesk.Revit.Exceptions.ArgumentNullException ( new global::Autodesk.Revit.Exceptions.FunctionId ( "d:\\sundial\\2015_px64\\source\\api\\revitapiifc\\gensrc\\APIIFCToolkitWrapper.cpp", 44, "Autodesk::Revit::DB::IFC::IFCData::IFCData" ), "object" );
         }
      }

      private void DestroyObject () {
         ReleaseUnmanagedResources ( true );
      }

      private void FinalizeObject () {
         ReleaseUnmanagedResources ( false );
      }

      protected virtual unsafe void ReleaseUnmanagedResources( [global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )] bool disposing ) {
         // Disposing destroys and then deletes the value. The other path uses the hospice or, with
         // no application, just drops the pointer. The field is cleared in both cases.
         global::EDMSelect* @object = m_pOwnedObject;
         if ( @object != null ) {
            if ( disposing ) {
               global::Module1.DestroyEDMSelect ( @object );
               global::Module1.delete ( @object );
            } else if ( global::Module1.GetRevitApplication () != null ) {
               global::Module1.DiscardEDMSelect ( global::Module1.GetDiscardedObjectsHospice ( global::Module1.GetRevitApplication () ), m_pOwnedObject );
            }
            m_pOwnedObject = null;
         }
      }

      [return: global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )]
      public static unsafe bool operator == ( IFCData first, IFCData second ) {
         // Reference checks through object avoid recursing into this operator. Example: null ==
         // null is true, d == null is false, and only two non-null wrappers reach EDMSelectEquals.
         if ( null == ( object ) first ) {
            return null == ( object ) second;
         }
         if ( null == ( object ) second ) {
            return false;
         }
         return global::Module1.EDMSelectEquals ( first.getNativeObjectAsEDMSelect (), second.getNativeObjectAsEDMSelect () );
      }

      [return: global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )]
      public static unsafe bool operator != ( IFCData first, IFCData second ) {
         // Mirrors ==: null != null is false and d != null is true; otherwise the native result is
         // negated.
         if ( null == ( object ) first ) {
            return null != ( object ) second;
         }
         if ( null == ( object ) second ) {
            return true;
         }
         return !global::Module1.EDMSelectEquals ( first.getNativeObjectAsEDMSelect (), second.getNativeObjectAsEDMSelect () );
      }

      [return: global::System.Runtime.InteropServices.MarshalAs ( global::System.Runtime.InteropServices.UnmanagedType.U1 )]
      public override unsafe bool Equals ( object obj ) {
         // Null, or anything that is not IFCData, gives false; otherwise the result matches ==.
         if ( null == obj ) {
            return false;
         }
         IFCData o = obj as IFCData;
         if ( null == ( object ) o ) {
            return false;
         }
         return this == o;
      }

      public override unsafe int GetHashCode () {
         // The hash comes from the native side, matching the native equality used by == and
         // Equals.
         return global::Module1.EDMSelectHashCode ( getNativeObjectAsEDMSelect () );
      }

      protected unsafe global::EDMSelect* getNativeObject () {
         return m_pOwnedObject;
      }

      internal unsafe global::EDMSelect* getNativeObjectAsEDMSelect () {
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
