/*
 * Provides module start-up support: a guarded load step, GC handles kept in native memory slots, a
 * counted init lock and exit-callback lists. InitializeModule first stores a failure message in
 * the language-support slot, so ReportModuleLoadFailure can read it back through GetHandleMessage
 * whatever fails later. AcquireInitLock raises InitCount and, when IsLockCreated is false, first
 * stores a new object through SetStoredValue. DropInitCount lowers the count and calls DestroyLock
 * when it reaches zero.
 */
using global::System;
using global::System.Runtime.InteropServices;
using global::System.Diagnostics;
using global::System.Threading;
using global::System.Runtime.CompilerServices;
using global::System.Security;
using global::System.Runtime.ConstrainedExecution;

internal partial class Module1 {
   [SecurityCritical]
   [DebuggerStepThrough]
   [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
   internal static unsafe void InitializeModule(LanguageSupport* languageSupport) {
      // Records whether ModuleLoadCount was raised, so cleanup runs only for a load that was
      // counted.
      bool loadCounted = false;
      // Constrained regions keep the finally below from being interrupted, so the count and
      // loadCounted always change together.
      RuntimeHelpers.PrepareConstrainedRegions();
      try {
         SetHandleMessage((GcHandleSlot*)languageSupport, "The C++ module failed to load.\n");
         RuntimeHelpers.PrepareConstrainedRegions();
         // The empty try exists only so the increment can run inside a finally.
         try {
         } finally {
            Interlocked.Increment(ref ModuleLoadCount);
            loadCounted = true;
         }
         InitializeLanguageSupport(languageSupport);
      } catch (Exception exception) {
         // The untyped catch below takes anything that does not arrive as an Exception and passes
         // null in its place.
         if (loadCounted) {
            CleanupFailedInitialization(languageSupport, exception);
         }
         ReportModuleLoadFailure(GetHandleMessage((GcHandleSlot*)languageSupport), exception);
      } catch {
         if (loadCounted) {
            CleanupFailedInitialization(languageSupport, null);
         }
         ReportModuleLoadFailure(GetHandleMessage((GcHandleSlot*)languageSupport), null);
      }
   }

   [SecuritySafeCritical]
   [DebuggerStepThrough]
   internal static unsafe GcHandleSlot* AllocHandleSlot( GcHandleSlot* slot) {
      // GCHandle.Alloc(null) makes a normal handle with no target yet; its 64-bit value is written
      // straight into the slot memory.
      IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
      *(long*)slot = intPtr.ToInt64();
      return slot;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static unsafe void FreeHandleSlot( GcHandleSlot* slot) {
      // Reads the handle back from the slot, frees it, and zeroes the slot so it reads as empty.
      IntPtr intPtr = new IntPtr(*(long*)slot);
      GCHandle handle = (GCHandle)intPtr;
      handle.Free();
      *(long*)slot = 0L;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static unsafe GcHandleSlot* SetHandleMessage( GcHandleSlot* slot,  string message) {
      // The slot must hold a handle from AllocHandleSlot; the message becomes that handle's
      // target.
      IntPtr intPtr = new IntPtr(*(long*)slot);
      GCHandle handle = (GCHandle)intPtr;
      handle.Target = message;
      return slot;
   }

   [SecuritySafeCritical]
   internal static unsafe string GetHandleMessage( GcHandleSlot* slot) {
      // The cast throws InvalidCastException if the target is not a string; a null target gives
      // null.
      IntPtr intPtr = new IntPtr(*(long*)slot);
      GCHandle handle = (GCHandle)intPtr;
      return (string)handle.Target;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static unsafe ValueType GetStoredValue() {
      // Returns null when no handle pointer is stored; otherwise returns the handle itself, boxed
      // as a GCHandle value, not its target.
      if (StoredValueHandle != null) {
         IntPtr intPtr = new IntPtr(StoredValueHandle);
         return (ValueType)GCHandle.FromIntPtr(intPtr);
      }
      return null;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static unsafe void SetStoredValue( object value) {
      StoredValueHandle = null;
      StoreValue(value);
   }

   [SecuritySafeCritical]
   [DebuggerStepThrough]
   [return: MarshalAs(UnmanagedType.U1)]
   internal static bool IsLockCreated() {
      return GetLockObject() != null;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static void IncrementInitCount() {
      // On first use, with no lock yet, a new object is stored and the count restarts, so the
      // first caller leaves InitCount at 1.
      if (!IsLockCreated()) {
         SetStoredValue(new object());
         InitCount = 0;
      }
      InitCount++;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static void DecrementInitCount() {
      // Example: two increments followed by two decrements go 2, 1, 0, and DestroyLock runs on the
      // second decrement.
      InitCount--;
      if (InitCount == 0) {
         DestroyLock();
      }
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static void EnterLock() {
      // Monitor.Enter throws ArgumentNullException for a null object, so callers check
      // IsLockCreated first, as EnterLockIfCreated does.
      Monitor.Enter(GetLockObject());
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static void ExitLock() {
      Monitor.Exit(GetLockObject());
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   [return: MarshalAs(UnmanagedType.U1)]
   internal static bool EnterLockIfCreated() {
      // The result tells the caller whether the lock was entered and so must later be exited.
      bool result = false;
      if (IsLockCreated()) {
         EnterLock();
         result = true;
      }
      return result;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   [return: MarshalAs(UnmanagedType.U1)]
   internal static bool ExitLockIfCreated() {
      bool result = false;
      if (IsLockCreated()) {
         ExitLock();
         result = true;
      }
      return result;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   [return: MarshalAs(UnmanagedType.U1)]
   internal static bool AcquireInitLock() {
      // The count rises even when false is returned, so DropInitCount is still needed to balance
      // it.
      IncrementInitCount();
      return IsLockCreated();
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static void DropInitCount() {
      DecrementInitCount();
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static unsafe int _initatexit_m() {
      int result = 0;
      if (AcquireInitLock()) {
         // 256 bytes gives room for 32 slots of 8 bytes each, matching __exit_list_size; begin and
         // end start equal, which marks the list empty.
         IntPtr block = Marshal.AllocHGlobal(256);
         __onexitbegin_m = (delegate*<void>*)EncodePointer(block.ToPointer());
         __onexitend_m = __onexitbegin_m;
         __exit_list_size = 32ul;
         result = 1;
      }
      return result;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static unsafe int _initatexit_app_domain() {
      // Same set-up for the app-domain list, but this method returns 1 whether or not
      // AcquireInitLock reports a lock.
      if (AcquireInitLock()) {
         IntPtr block = Marshal.AllocHGlobal(256);
         __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
         __onexitend_app_domain = __onexitbegin_app_domain;
         __exit_list_size_app_domain = 32ul;
      }
      return 1;
   }

   [DebuggerStepThrough]
   internal static ModuleHandle GetThisModuleHandle() {
      // The module that declares ThisModule supplies the handle that ResolveFunctionPointer
      // resolves tokens against.
      return typeof(ThisModule).Module.ModuleHandle;
   }

   [SecurityCritical]
   [DebuggerStepThrough]
   internal static unsafe delegate*<void*> ResolveFunctionPointer( delegate*<void*> methodToken) {
      // The pointer value is treated as a metadata token: cast to int, resolved to a method handle
      // in this module, then turned into a callable entry point.
      IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();
      return (delegate*<void*>)functionPointer.ToPointer();
   }
}
