/*
 * Wraps native objects, buffers and managed references for a viewer pipeline that mixes raw
 * pointers with managed types. Most wrappers keep their single pointer in the first machine word
 * of the struct, and each family has a matching set of calls. Construct or Alloc fills that word,
 * Get reads it or its target, and Destroy, Free or Detach releases or clears it. Managed objects
 * are handed to native code as GCHandle values, so each AllocXHandle must be paired with the
 * matching FreeXHandle. Many observer, overlay and allocator members have empty bodies or return a
 * constant for any input, so callers get the same fixed reply each time.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Builds the shared colour gradient table manager on first call and returns the same cached
    /// pointer on every later call.
    /// </summary>
    internal static unsafe ColorGradientTableManager* GetColorGradientTableManager()
    {
        // The cached field stays null until a construction succeeds, so a failed attempt leaves
        // the next call free to try again.
        if (colorGradientTableManager == null)
        {
            // The 24 bytes here must match the size the constructor writes into; the allocation
            // happens before any constructor runs.
            ColorGradientTableManager* memory = (ColorGradientTableManager*)AllocateMemory(24ul);
            ColorGradientTableManager* manager;
            // This flag records whether the constructor returned normally. The finally block can
            // then tell a throw apart from success without catching the exception.
            bool constructed = false;
            try
            {
                // If the allocation came back null, the constructor is skipped and null is stored
                // as the result.
                manager = memory != null ? ConstructColorGradientTableManager(memory) : null;
                constructed = true;
            }
            finally
            {
                // This branch runs only when the constructor threw. The raw block is freed and the
                // exception keeps propagating, so the field below is never assigned.
                if (!constructed)
                {
                    delete((void*)memory);
                }
            }
            // The field is written only after construction finished. A half-built object is
            // therefore never published to later callers.
            colorGradientTableManager = manager;
        }
        return colorGradientTableManager;
    }

    /// <summary>
    /// Forwards to the runtime's _hypot, which gives the length of the vector (x, y); for (3, 4)
    /// that is 5.
    /// </summary>
    internal static double hypot(double x, double y)
    {
        return _hypot(x, y);
    }

    /// <summary>
    /// Hands both addresses to __ExceptionPtrCopy and returns the target, so calls can be chained
    /// like an assignment operator.
    /// </summary>
    internal static unsafe std.exception_ptr* CopyExceptionPtr(std.exception_ptr* target, std.exception_ptr* source)
    {
        __ExceptionPtrCopy((void*)target, (void*)source);
        return target;
    }

    /// <summary>
    /// Allocates nothing and ignores size; it returns the caller's address so an object can be
    /// built in storage the caller already owns.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* where)
    {
        return where;
    }

    /// <summary>
    /// The body is empty. The failure paths of the Construct*Pointer methods below call it on the
    /// same address they were given.
    /// </summary>
    internal static unsafe void PlacementDelete(void* memory, void* place)
    {
    }

    /// <summary>
    /// A zero count returns the destination without calling memmove. Any other count copies that
    /// many bytes, and memmove's result is returned.
    /// </summary>
    internal static unsafe sbyte* MoveChars(sbyte* destination, sbyte* source, ulong count)
    {
        return (count == 0ul) ? destination : (sbyte*)memmove((void*)destination, (void*)source, count);
    }

    /// <summary>
    /// Copies exactly one byte from right to left; neither pointer is checked for null.
    /// </summary>
    internal static unsafe void AssignChar(sbyte* left, sbyte* right)
    {
        *left = *right;
    }

    /// <summary>
    /// Copies the container's first pointer-sized word into the iterator's first word. With a null
    /// container the iterator is left as it was.
    /// </summary>
    internal static unsafe void AdoptIterator(std._Iterator_base12* iterator, std._Container_base12* container)
    {
        if (container != null)
        {
            *(void**)iterator = *(void**)container;
        }
    }

    /// <summary>
    /// The body is empty and target is returned as is, so assigning one tag to another changes
    /// nothing.
    /// </summary>
    internal static unsafe std.CopyOnlyTag* AssignCopyOnlyTag(std.CopyOnlyTag* target, std.CopyOnlyTag* source)
    {
        return target;
    }

    /// <summary>
    /// Stores the mutex in the monitor's first word before locking, because DestroyMutexMonitor
    /// reads that same word to know what to unlock.
    /// </summary>
    internal static unsafe TelveLix.LTUtilMutexMonitor* ConstructMutexMonitor(TelveLix.LTUtilMutexMonitor* monitor, TelveLix.LTUtilMutex* mutex)
    {
        *(TelveLix.LTUtilMutex**)monitor = mutex;
        // A null mutex is stored but never locked, so the paired destroy call also skips the
        // unlock.
        if (mutex != null)
        {
            LockMutex(mutex);
        }
        return monitor;
    }

    /// <summary>
    /// Must follow ConstructMutexMonitor on the same monitor; it unlocks whatever mutex was stored
    /// there, which gives lock-for-scope behaviour.
    /// </summary>
    internal static unsafe void DestroyMutexMonitor(TelveLix.LTUtilMutexMonitor* monitor)
    {
        TelveLix.LTUtilMutex* mutex = *(TelveLix.LTUtilMutex**)monitor;
        if (mutex != null)
        {
            UnlockMutex(mutex);
        }
    }

    /// <summary>
    /// Casts the error to its exception base and lets DisposeException do all the cleanup. The
    /// other Destroy*Error methods below follow the same pattern.
    /// </summary>
    internal static unsafe void DestroyRuntimeError(std.runtime_error* error)
    {
        DisposeException((std.exception*)error);
    }

    /// <summary>
    /// This and the Observer methods after it have empty bodies, so every notification sent to them
    /// is ignored.
    /// </summary>
    internal static unsafe void ObserverContentChanged(TelveLix.LTIViewer.Observer* observer, void* content)
    {
    }

    internal static unsafe void ObserverControlChanged(TelveLix.LTIViewer.Observer* observer, TelveLix.LTIControl* control)
    {
    }

    internal static unsafe void ObserverActionPerformed(TelveLix.LTIViewer.Observer* observer, TelveLix.LTIViewerAction action)
    {
    }

    internal static unsafe void ObserverViewChanged(TelveLix.LTIViewer.Observer* observer, TelveLix.ViewCenter* center, double mag)
    {
    }

    internal static unsafe void ObserverViewportChanged(TelveLix.LTIViewer.Observer* observer, TelveLix.ViewerPosition* pos, TelveLix.ViewerSize* size)
    {
    }

    internal static unsafe void ObserverSceneStarted(TelveLix.LTIViewer.Observer* observer, TelveLix.LTIImageStage* imageStage, TelveLix.LTIScene* scene)
    {
    }

    internal static unsafe void ObserverSceneFinished(TelveLix.LTIViewer.Observer* observer, TelveLix.LTIImageStage* imageStage, TelveLix.LTIScene* scene, uint sts)
    {
    }

    internal static unsafe void ObserverBufferReady(TelveLix.LTIViewer.Observer* observer, TelveLix.LTIScene* scene, TelveLix.LTISceneBuffer* buffer, uint sts)
    {
    }

    /// <summary>
    /// Returns the pointer untouched; nothing is initialised.
    /// </summary>
    internal static unsafe std._Ignore* ConstructIgnore(std._Ignore* ignore)
    {
        return ignore;
    }

    /// <summary>
    /// Same empty assignment as AssignCopyOnlyTag: target is returned unchanged.
    /// </summary>
    internal static unsafe std.AssignOnlyTag* AssignAssignOnlyTag(std.AssignOnlyTag* target, std.AssignOnlyTag* source)
    {
        return target;
    }

    /// <summary>
    /// Two categories count as equal only when they are the same object in memory, since addresses
    /// are compared rather than contents.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ErrorCategoryEquals(std.error_category* left, std.error_category* right)
    {
        return left == right;
    }

    /// <summary>
    /// Reads the int at the start of the error_code. The code relies on the numeric value sitting
    /// first in the struct.
    /// </summary>
    internal static unsafe int ErrorCodeValue(std.error_code* code)
    {
        return *(int*)code;
    }

    /// <summary>
    /// Reads the leading int of the condition, laid out the same way as error_code above.
    /// </summary>
    internal static unsafe int ErrorConditionValue(std.error_condition* condition)
    {
        return *(int*)condition;
    }

    internal static unsafe void DestroySystemErrorBase(std._System_error* error)
    {
        DisposeException((std.exception*)error);
    }

    internal static unsafe void DestroySystemError(std.system_error* error)
    {
        DisposeException((std.exception*)error);
    }

    internal static unsafe void DestroyIosFailure(std.ios_base.failure* error)
    {
        DisposeException((std.exception*)error);
    }

    /// <summary>
    /// Fills the three out-parameters with fixed values whatever the control is: unsigned 8-bit
    /// samples, RGB colour space and 3 bands.
    /// </summary>
    internal static unsafe void GetControlPixelProperties(TelveLix.GeoViewer.Base.LTIControlImp* control, LTIDataType* datatype, ushort* numBands, LTIColorSpace* colorspace)
    {
        *datatype = LTIDataType.LTI_DATATYPE_UINT8;
        *colorspace = LTIColorSpace.LTI_COLORSPACE_RGB;
        *numBands = 3;
    }

    /// <summary>
    /// Puts the block from AllocateBuffer into the buffer's first word. GetNativeStringBuffer and
    /// DetachNativeStringBuffer both read that word, and DestroyNativeStringBuffer passes it to
    /// ReleaseBuffer.
    /// </summary>
    internal static unsafe msclr.interop.details.NativeStringBuffer* ConstructNativeStringBuffer(msclr.interop.details.NativeStringBuffer* buffer, ulong size)
    {
        *(sbyte**)buffer = (sbyte*)AllocateBuffer(size);
        return buffer;
    }

    /// <summary>
    /// Hands the stored pointer to ReleaseBuffer but leaves it in place, so the struct must not be
    /// used again afterwards.
    /// </summary>
    internal static unsafe void DestroyNativeStringBuffer(msclr.interop.details.NativeStringBuffer* buffer)
    {
        ReleaseBuffer(*(void**)buffer);
    }

    internal static unsafe sbyte* GetNativeStringBuffer(msclr.interop.details.NativeStringBuffer* buffer)
    {
        return *(sbyte**)buffer;
    }

    /// <summary>
    /// Returns the stored pointer and nulls the field. The caller now owns the block, and a later
    /// DestroyNativeStringBuffer no longer passes it to ReleaseBuffer.
    /// </summary>
    internal static unsafe sbyte* DetachNativeStringBuffer(msclr.interop.details.NativeStringBuffer* buffer)
    {
        sbyte* ptr = *(sbyte**)buffer;
        *(sbyte**)buffer = null;
        return ptr;
    }

    internal static unsafe void DestroyNativeBuffer(std.NativeBuffer* buffer)
    {
        // Passes true and 0 to TidyNativeBuffer; this method adds no other cleanup of its own.
        TidyNativeBuffer(buffer, true, 0ul);
    }

    internal static unsafe std.NativeBuffer* CopyNativeBuffer(std.NativeBuffer* target, std.NativeBuffer* source)
    {
        // Checks for self-assignment first, so copying a buffer onto itself does not call
        // AssignNativeBuffer at all.
        if (target != source)
        {
            // Uses 0 and ulong.MaxValue as the range arguments, the same pair the two-argument
            // AssignNativeBuffer overload passes.
            AssignNativeBuffer(target, source, 0ul, ulong.MaxValue);
        }
        return target;
    }

    /// <summary>
    /// GCHandle.Alloc makes a normal handle, so the control is kept alive until FreeControlHandle
    /// runs. The handle's IntPtr is stored in the first word for native code to carry.
    /// </summary>
    internal static unsafe ControlHandle* AllocControlHandle(ControlHandle* handle, TelveLix.GeoViewer.Base.LTIControl control)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)control));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeControlHandle(ControlHandle* handle)
    {
        // Rebuilds the GCHandle from the stored word. If the word is already null, FromIntPtr gets
        // IntPtr.Zero and throws InvalidOperationException.
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        // Freeing lets the control be collected; the next line clears the word so the old handle
        // value is not reused.
        gcHandle.Free();
        *(void**)handle = null;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.LTIControl GetControlHandleTarget(ControlHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        // The cast throws InvalidCastException if the handle's target is not an LTIControl, and
        // fails on a null word just as the free path does.
        return (TelveLix.GeoViewer.Base.LTIControl)gcHandle.Target;
    }

    internal static unsafe std.NativeBuffer* AssignNativeBuffer(std.NativeBuffer* target, std.NativeBuffer* source)
    {
        return AssignNativeBuffer(target, source, 0ul, ulong.MaxValue);
    }

    /// <summary>
    /// This and the other allocator constructors, copies and selectors below return one of their
    /// arguments and keep no state. That is why the equality checks further down can return a
    /// constant.
    /// </summary>
    internal static unsafe std.CharAllocator* ConstructCharAllocator(std.CharAllocator* allocator)
    {
        return allocator;
    }

    internal static unsafe void ConstructAllocatorProxy(std.AllocatorProxy* proxy, std.WrappedCharAllocator* allocator)
    {
    }

    internal static unsafe std.WrappedCharAllocator* GetProxiedAllocator(std.AllocatorProxy* proxy, std.WrappedCharAllocator* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// Returns the other allocator and ignores the first one.
    /// </summary>
    internal static unsafe std.WrappedCharAllocator* SelectWrappedAllocator(std.WrappedCharAllocator* allocator, std.WrappedCharAllocator* other)
    {
        return other;
    }

    internal static unsafe std.WrappedCharAllocator* ConstructWrappedAllocator(std.WrappedCharAllocator* allocator)
    {
        return allocator;
    }

    internal static unsafe std.WrappedCharAllocator* ConstructWrappedAllocator(std.WrappedCharAllocator* allocator, std.CharAllocator* source)
    {
        return allocator;
    }

    /// <summary>
    /// Frees the block with delete; count is not used.
    /// </summary>
    internal static unsafe void DeallocateWrapped(std.WrappedCharAllocator* allocator, sbyte* ptr, ulong count)
    {
        delete((void*)ptr);
    }

    internal static unsafe std.CharAllocator* CopyConstructCharAllocator(std.CharAllocator* allocator, std.CharAllocator* source)
    {
        return allocator;
    }

    /// <summary>
    /// Reports one less than ulong.MaxValue (18446744073709551614) as the size limit, without
    /// reading the buffer.
    /// </summary>
    internal static unsafe ulong GetNativeBufferMaxSize(std.NativeBuffer* buffer)
    {
        return 18446744073709551614;
    }

    /// <summary>
    /// Like SelectWrappedAllocator, returns the second argument unchanged.
    /// </summary>
    internal static unsafe std.CharAllocator* SelectCharAllocator(std.CharAllocator* allocator, std.CharAllocator* other)
    {
        return other;
    }

    internal static unsafe std.CharAllocator* CopyAssignCharAllocator(std.CharAllocator* allocator, std.CharAllocator* source)
    {
        return allocator;
    }

    /// <summary>
    /// Same as DeallocateWrapped: delete is called on the pointer and the count is ignored.
    /// </summary>
    internal static unsafe void DeallocateChars(std.CharAllocator* allocator, sbyte* ptr, ulong count)
    {
        delete((void*)ptr);
    }

    internal static unsafe std.IteratorState* AssignIteratorState(std.IteratorState* target, std.IteratorState* source)
    {
        return target;
    }

    /// <summary>
    /// A zero count returns null without calling AllocateMemory. A failed allocation calls
    /// ResetStatus and also returns null, so callers must check for null in both cases.
    /// </summary>
    internal static unsafe sbyte* AllocateWrapped(std.WrappedCharAllocator* allocator, ulong count)
    {
        void* memory = null;
        if (count != 0ul)
        {
            memory = AllocateMemory(count);
            // Callers get null for a zero request and for a failed one, and cannot tell the two
            // apart from the return value alone.
            if (memory == null)
            {
                ResetStatus();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    /// <summary>
    /// This and the other allocator size queries return ulong.MaxValue no matter which allocator is
    /// passed.
    /// </summary>
    internal static unsafe ulong GetWrappedAllocatorMaxSize(std.WrappedCharAllocator* allocator)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// Same steps as AllocateWrapped. Example: a count of 0 returns null, and a count of 16 returns
    /// AllocateMemory(16) or null after ResetStatus.
    /// </summary>
    internal static unsafe sbyte* AllocateChars(std.CharAllocator* allocator, ulong count)
    {
        void* memory = null;
        if (count != 0ul)
        {
            memory = AllocateMemory(count);
            if (memory == null)
            {
                ResetStatus();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    internal static unsafe ulong GetCharAllocatorMaxSize(std.CharAllocator* allocator)
    {
        return ulong.MaxValue;
    }

    internal static unsafe ulong GetCharAllocatorLimit(std.CharAllocator* allocator)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// The int is widened to double first, so Log10(1000) is 3, Log10(0) is negative infinity and a
    /// negative value gives NaN.
    /// </summary>
    internal static double Log10(int value)
    {
        return Math.Log10(value);
    }

    /// <summary>
    /// The base is widened to double; Pow(2, 0.5) is about 1.414.
    /// </summary>
    internal static double Pow(int value, double exponent)
    {
        return Math.Pow(value, exponent);
    }

    /// <summary>
    /// Always false, which agrees with WrappedAllocatorsEqual always returning true: any two
    /// wrapped allocators are treated as interchangeable.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrappedAllocatorsDiffer(std.WrappedCharAllocator* left, std.WrappedCharAllocator* right)
    {
        return false;
    }

    /// <summary>
    /// Copies *value into *pointer; with a null pointer slot nothing is written and value is not
    /// read.
    /// </summary>
    internal static unsafe void ConstructWrappedPointer(std.WrappedCharAllocator* allocator, sbyte** pointer, sbyte** value)
    {
        // The flag lets the finally block run its cleanup only when the copy threw.
        bool constructed = false;
        try
        {
            if (pointer != null)
            {
                *pointer = *value;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                // On that failure path it calls PlacementDelete, whose body is empty, and the
                // exception keeps propagating.
                PlacementDelete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe void DestroyWrappedPointer(std.WrappedCharAllocator* allocator, sbyte** pointer)
    {
    }

    internal static unsafe sbyte* PassThroughChars(sbyte* value)
    {
        return value;
    }

    /// <summary>
    /// hint is ignored. The allocation steps match AllocateChars exactly, including null for a zero
    /// count.
    /// </summary>
    internal static unsafe sbyte* AllocateCharsHint(ulong count, sbyte* hint)
    {
        void* memory = null;
        if (count != 0ul)
        {
            memory = AllocateMemory(count);
            if (memory == null)
            {
                ResetStatus();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrappedAllocatorsEqual(std.WrappedCharAllocator* left, std.WrappedCharAllocator* right)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CharAllocatorsEqual(std.CharAllocator* left, std.CharAllocator* right)
    {
        return true;
    }

    internal static unsafe sbyte** PassThroughCharPointers(sbyte** value)
    {
        return value;
    }

    /// <summary>
    /// Same guarded copy and failure path as ConstructWrappedPointer, taken through the plain char
    /// allocator.
    /// </summary>
    internal static unsafe void ConstructCharPointer(std.CharAllocator* allocator, sbyte** pointer, sbyte** value)
    {
        bool constructed = false;
        try
        {
            if (pointer != null)
            {
                *pointer = *value;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                PlacementDelete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe void DestroyCharPointer(std.CharAllocator* allocator, sbyte** pointer)
    {
    }

    /// <summary>
    /// A third copy of the same construct pattern: copy when the slot is non-null, and call
    /// PlacementDelete only if the copy throws.
    /// </summary>
    internal static unsafe void ConstructAllocatedPointer(std.CharAllocator* allocator, sbyte** pointer, sbyte** value)
    {
        bool constructed = false;
        try
        {
            if (pointer != null)
            {
                *pointer = *value;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                PlacementDelete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe void DestroyAllocatedPointer(std.CharAllocator* allocator, sbyte** pointer)
    {
    }

    /// <summary>
    /// Runs DisposeMgrsReprojector first. Storage is freed only when bit 0 of flags is set, so
    /// flags 1 or 3 free it and 0 or 2 only dispose it.
    /// </summary>
    internal static unsafe void* DeleteMgrsReprojector(TelveLix.LTIReprojectPointToMGRS* reprojector, uint flags)
    {
        DisposeMgrsReprojector(reprojector);
        if ((flags & 1u) != 0u)
        {
            delete((void*)reprojector);
        }
        // The pointer comes back even when its storage was just freed, so callers must not
        // dereference it in that case.
        return (void*)reprojector;
    }

    /// <summary>
    /// Same GCHandle pattern as AllocControlHandle: the search bounds object stays alive until
    /// FreeSearchBoundsHandle.
    /// </summary>
    internal static unsafe SearchBoundsHandle* AllocSearchBoundsHandle(SearchBoundsHandle* handle, TelveLix.GeoViewer.Base.LTIMultiImageStageViewerX.SearchBounds target)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)target));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeSearchBoundsHandle(SearchBoundsHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Free();
        *(void**)handle = null;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.LTIMultiImageStageViewerX.SearchBounds GetSearchBoundsHandleTarget(SearchBoundsHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        return (TelveLix.GeoViewer.Base.LTIMultiImageStageViewerX.SearchBounds)gcHandle.Target;
    }

    /// <summary>
    /// Keeps the search point alive through a normal GCHandle whose IntPtr sits in the first word.
    /// </summary>
    internal static unsafe SearchPointHandle* AllocSearchPointHandle(SearchPointHandle* handle, TelveLix.GeoViewer.Base.LTIMultiImageStageViewerX.SearchPoint target)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)target));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeSearchPointHandle(SearchPointHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Free();
        *(void**)handle = null;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.LTIMultiImageStageViewerX.SearchPoint GetSearchPointHandleTarget(SearchPointHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        return (TelveLix.GeoViewer.Base.LTIMultiImageStageViewerX.SearchPoint)gcHandle.Target;
    }

    /// <summary>
    /// Rounds toward negative infinity before truncating, so -1.2 gives -2 and 1.8 gives 1.
    /// </summary>
    internal static int FloorToInt(double value)
    {
        return (int)Math.Floor(value);
    }

    /// <summary>
    /// Adds 0.5 and floors, so halves always round up toward positive infinity: 2.5 gives 3, -2.5
    /// gives -2 and -2.6 gives -3.
    /// </summary>
    internal static int RoundToInt(double value)
    {
        return (int)Math.Floor(value + 0.5);
    }

    /// <summary>
    /// Casts to the base progress delegate and calls UnregisterProgressCallback; nothing else is
    /// released here.
    /// </summary>
    internal static unsafe void DestroyProgressDelegate(My2DProgressDelegate* progressDelegate)
    {
        UnregisterProgressCallback((TelveLix.ProgressDelegate*)progressDelegate);
    }

    /// <summary>
    /// Same flag rule as DeleteMgrsReprojector: DisposeSceneBuffer always runs, and delete runs
    /// only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* DeleteSceneBuffer(TelveLix.LTISceneBuffer* buffer, uint flags)
    {
        DisposeSceneBuffer(buffer);
        if ((flags & 1u) != 0u)
        {
            delete((void*)buffer);
        }
        return (void*)buffer;
    }

    /// <summary>
    /// Unlike GetColorGradientTableManager, nothing is cached, so every call makes a new 216-byte
    /// reader that the caller owns.
    /// </summary>
    internal static unsafe TelveLix.LidarImageReader* CreateLidarImageReader()
    {
        TelveLix.LidarImageReader* memory = (TelveLix.LidarImageReader*)AllocateMemory(216ul);
        TelveLix.LidarImageReader* reader;
        bool constructed = false;
        try
        {
            reader = memory != null ? ConstructLidarImageReader(memory) : null;
            constructed = true;
        }
        finally
        {
            // If ConstructLidarImageReader throws, the raw block is freed and the exception
            // propagates, so no half-built reader leaks.
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        return reader;
    }

    /// <summary>
    /// Returns null for every reader, so callers must handle a missing description.
    /// </summary>
    internal static unsafe sbyte* GetLidarImageReaderDescription(TelveLix.LidarImageReader* reader)
    {
        return null;
    }

    /// <summary>
    /// Stores the caller's pointer without copying it; the holder now owns it and later passes it
    /// to ReleaseBuffer.
    /// </summary>
    internal static unsafe TelveLix.UnicodeStringPtr* ConstructUnicodeStringPtr(TelveLix.UnicodeStringPtr* holder, ushort* ptr)
    {
        *(ushort**)holder = ptr;
        return holder;
    }

    /// <summary>
    /// Releases the stored string and then nulls the field, so calling it twice passes null to
    /// ReleaseBuffer the second time.
    /// </summary>
    internal static unsafe void DestroyUnicodeStringPtr(TelveLix.UnicodeStringPtr* holder)
    {
        ReleaseBuffer(*(void**)holder);
        *(void**)holder = null;
    }

    /// <summary>
    /// Does exactly the same as DestroyUnicodeStringPtr.
    /// </summary>
    internal static unsafe void ReleaseUnicodeStringPtr(TelveLix.UnicodeStringPtr* holder)
    {
        ReleaseBuffer(*(void**)holder);
        *(void**)holder = null;
    }

    /// <summary>
    /// Treats the GeoTIFF writer as its TIFF base and leaves the cleanup to DisposeTiffWriter.
    /// </summary>
    internal static unsafe void DestroyGeoTiffWriter(TelveLix.GeoTIFFImageWriter* writer)
    {
        DisposeTiffWriter((TelveLix.TIFFImageWriter*)writer);
    }

    /// <summary>
    /// Keeps the histogram handler alive through a normal GCHandle until FreeHistogramHandle runs.
    /// </summary>
    internal static unsafe HistogramHandleHolder* AllocHistogramHandle(HistogramHandleHolder* handle, TelveLix.GeoViewer.Base.Pipeline.HistogramHandler target)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)target));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeHistogramHandle(HistogramHandleHolder* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Free();
        *(void**)handle = null;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.Pipeline.HistogramHandler GetHistogramHandleTarget(HistogramHandleHolder* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        return (TelveLix.GeoViewer.Base.Pipeline.HistogramHandler)gcHandle.Target;
    }

    /// <summary>
    /// Creates a new reader with CreateViewerImagerReader and stores it in the holder's first word.
    /// The Get and GetAddress methods that follow both depend on that layout.
    /// </summary>
    internal static unsafe TelveLix.ViewerImagerReaderPtr* ConstructViewerImagerReaderPtr(TelveLix.ViewerImagerReaderPtr* holder)
    {
        *(TelveLix.ViewerImagerReader**)holder = CreateViewerImagerReader();
        return holder;
    }

    internal static unsafe TelveLix.ViewerImagerReader* GetViewerImagerReader(TelveLix.ViewerImagerReaderPtr* holder)
    {
        return *(TelveLix.ViewerImagerReader**)holder;
    }

    /// <summary>
    /// Returns the holder itself cast to a pointer-to-pointer, so a write through it replaces the
    /// stored reader without releasing the old one.
    /// </summary>
    internal static unsafe TelveLix.ViewerImagerReader** GetViewerImagerReaderAddress(TelveLix.ViewerImagerReaderPtr* holder)
    {
        return (TelveLix.ViewerImagerReader**)holder;
    }

    /// <summary>
    /// Same holder pattern, filled by CreateRpcWarpFilter.
    /// </summary>
    internal static unsafe TelveLix.RpcWarpFilterPtr* ConstructRpcWarpFilterPtr(TelveLix.RpcWarpFilterPtr* holder)
    {
        *(TelveLix.LTIRPCWarpFilter**)holder = CreateRpcWarpFilter();
        return holder;
    }

    internal static unsafe TelveLix.LTIRPCWarpFilter* GetRpcWarpFilter(TelveLix.RpcWarpFilterPtr* holder)
    {
        return *(TelveLix.LTIRPCWarpFilter**)holder;
    }

    internal static unsafe TelveLix.LTIRPCWarpFilter** GetRpcWarpFilterAddress(TelveLix.RpcWarpFilterPtr* holder)
    {
        return (TelveLix.LTIRPCWarpFilter**)holder;
    }

    /// <summary>
    /// Each call makes a new reader through CreateLidarImageReader, so two holders never share a
    /// reader.
    /// </summary>
    internal static unsafe TelveLix.LidarReaderPtr* ConstructLidarReaderPtr(TelveLix.LidarReaderPtr* holder)
    {
        *(TelveLix.LidarImageReader**)holder = CreateLidarImageReader();
        return holder;
    }

    internal static unsafe TelveLix.LidarImageReader* GetLidarReader(TelveLix.LidarReaderPtr* holder)
    {
        return *(TelveLix.LidarImageReader**)holder;
    }

    internal static unsafe TelveLix.LidarImageReader** GetLidarReaderAddress(TelveLix.LidarReaderPtr* holder)
    {
        return (TelveLix.LidarImageReader**)holder;
    }

    /// <summary>
    /// Same holder pattern; the first word holds the image server delegate.
    /// </summary>
    internal static unsafe TelveLix.ImageServerDelegatePtr* ConstructImageServerDelegatePtr(TelveLix.ImageServerDelegatePtr* holder)
    {
        *(TelveLix.LTIImageServerDelegate**)holder = CreateImageServerDelegate();
        return holder;
    }

    internal static unsafe TelveLix.LTIImageServerDelegate* GetImageServerDelegate(TelveLix.ImageServerDelegatePtr* holder)
    {
        return *(TelveLix.LTIImageServerDelegate**)holder;
    }

    internal static unsafe TelveLix.LTIImageServerDelegate** GetImageServerDelegateAddress(TelveLix.ImageServerDelegatePtr* holder)
    {
        return (TelveLix.LTIImageServerDelegate**)holder;
    }

    internal static unsafe TelveLix.ImageletReaderPtr* ConstructImageletReaderPtr(TelveLix.ImageletReaderPtr* holder)
    {
        *(TelveLix.LTIImageletReader**)holder = CreateImageletReader();
        return holder;
    }

    internal static unsafe TelveLix.LTIImageletReader* GetImageletReader(TelveLix.ImageletReaderPtr* holder)
    {
        return *(TelveLix.LTIImageletReader**)holder;
    }

    internal static unsafe TelveLix.LTIImageletReader** GetImageletReaderAddress(TelveLix.ImageletReaderPtr* holder)
    {
        return (TelveLix.LTIImageletReader**)holder;
    }

    /// <summary>
    /// The holder type suggests a reader, but it stores the result of CreateJpeg2000ReaderManager
    /// and hands back a Jpeg2000ReaderManager.
    /// </summary>
    internal static unsafe TelveLix.Jpeg2000ReaderPtr* ConstructJpeg2000ReaderPtr(TelveLix.Jpeg2000ReaderPtr* holder)
    {
        *(TelveLix.Jpeg2000ReaderManager**)holder = CreateJpeg2000ReaderManager();
        return holder;
    }

    internal static unsafe TelveLix.Jpeg2000ReaderManager* GetJpeg2000ReaderManager(TelveLix.Jpeg2000ReaderPtr* holder)
    {
        return *(TelveLix.Jpeg2000ReaderManager**)holder;
    }

    internal static unsafe TelveLix.Jpeg2000ReaderManager** GetJpeg2000ReaderManagerAddress(TelveLix.Jpeg2000ReaderPtr* holder)
    {
        return (TelveLix.Jpeg2000ReaderManager**)holder;
    }

    internal static unsafe TelveLix.WmsDelegatePtr* ConstructWmsDelegatePtr(TelveLix.WmsDelegatePtr* holder)
    {
        *(TelveLix.LTIWmsDelegate**)holder = CreateWmsDelegate();
        return holder;
    }

    internal static unsafe TelveLix.LTIWmsDelegate* GetWmsDelegate(TelveLix.WmsDelegatePtr* holder)
    {
        return *(TelveLix.LTIWmsDelegate**)holder;
    }

    internal static unsafe TelveLix.LTIWmsDelegate** GetWmsDelegateAddress(TelveLix.WmsDelegatePtr* holder)
    {
        return (TelveLix.LTIWmsDelegate**)holder;
    }

    internal static unsafe TelveLix.TiledDelegatePtr* ConstructTiledDelegatePtr(TelveLix.TiledDelegatePtr* holder)
    {
        *(TelveLix.LTITiledDelegate**)holder = CreateTiledDelegate();
        return holder;
    }

    internal static unsafe TelveLix.LTITiledDelegate* GetTiledDelegate(TelveLix.TiledDelegatePtr* holder)
    {
        return *(TelveLix.LTITiledDelegate**)holder;
    }

    internal static unsafe TelveLix.LTITiledDelegate** GetTiledDelegateAddress(TelveLix.TiledDelegatePtr* holder)
    {
        return (TelveLix.LTITiledDelegate**)holder;
    }

    /// <summary>
    /// This holder has no Construct method in this class, so its first word must be filled
    /// elsewhere before it is read.
    /// </summary>
    internal static unsafe TelveLix.LTIImageStage* GetImageStage(TelveLix.ImageStagePtr* holder)
    {
        return *(TelveLix.LTIImageStage**)holder;
    }

    internal static unsafe TelveLix.LTIImageStage** GetImageStageAddress(TelveLix.ImageStagePtr* holder)
    {
        return (TelveLix.LTIImageStage**)holder;
    }

    internal static unsafe TelveLix.EmbeddedImagePtr* ConstructEmbeddedImagePtr(TelveLix.EmbeddedImagePtr* holder)
    {
        *(TelveLix.LTIEmbeddedImage**)holder = CreateEmbeddedImage();
        return holder;
    }

    internal static unsafe TelveLix.LTIEmbeddedImage* GetEmbeddedImage(TelveLix.EmbeddedImagePtr* holder)
    {
        return *(TelveLix.LTIEmbeddedImage**)holder;
    }

    internal static unsafe TelveLix.LTIEmbeddedImage** GetEmbeddedImageAddress(TelveLix.EmbeddedImagePtr* holder)
    {
        return (TelveLix.LTIEmbeddedImage**)holder;
    }

    internal static unsafe TelveLix.MultiResFilterPtr* ConstructMultiResFilterPtr(TelveLix.MultiResFilterPtr* holder)
    {
        *(TelveLix.LTIMultiResFilter**)holder = CreateMultiResFilter();
        return holder;
    }

    internal static unsafe TelveLix.LTIMultiResFilter* GetMultiResFilter(TelveLix.MultiResFilterPtr* holder)
    {
        return *(TelveLix.LTIMultiResFilter**)holder;
    }

    internal static unsafe TelveLix.LTIMultiResFilter** GetMultiResFilterAddress(TelveLix.MultiResFilterPtr* holder)
    {
        return (TelveLix.LTIMultiResFilter**)holder;
    }

    internal static unsafe TelveLix.GdalWarpFilterPtr* ConstructGdalWarpFilterPtr(TelveLix.GdalWarpFilterPtr* holder)
    {
        *(TelveLix.LTIGDALWarpFilter**)holder = CreateGdalWarpFilter();
        return holder;
    }

    internal static unsafe TelveLix.LTIGDALWarpFilter* GetGdalWarpFilter(TelveLix.GdalWarpFilterPtr* holder)
    {
        return *(TelveLix.LTIGDALWarpFilter**)holder;
    }

    internal static unsafe TelveLix.LTIGDALWarpFilter** GetGdalWarpFilterAddress(TelveLix.GdalWarpFilterPtr* holder)
    {
        return (TelveLix.LTIGDALWarpFilter**)holder;
    }

    /// <summary>
    /// Same holder pattern, filled by CreateHistogramFilter.
    /// </summary>
    internal static unsafe TelveLix.HistogramFilterPtr* ConstructHistogramFilterPtr(TelveLix.HistogramFilterPtr* holder)
    {
        *(TelveLix.LTIHistogramFilter**)holder = CreateHistogramFilter();
        return holder;
    }

    internal static unsafe TelveLix.LTIHistogramFilter* GetHistogramFilter(TelveLix.HistogramFilterPtr* holder)
    {
        return *(TelveLix.LTIHistogramFilter**)holder;
    }

    internal static unsafe TelveLix.LTIHistogramFilter** GetHistogramFilterAddress(TelveLix.HistogramFilterPtr* holder)
    {
        return (TelveLix.LTIHistogramFilter**)holder;
    }

    internal static unsafe TelveLix.SwitchFilterPtr* ConstructSwitchFilterPtr(TelveLix.SwitchFilterPtr* holder)
    {
        *(TelveLix.LTISwitchFilter**)holder = CreateSwitchFilter();
        return holder;
    }

    internal static unsafe TelveLix.LTISwitchFilter* GetSwitchFilter(TelveLix.SwitchFilterPtr* holder)
    {
        return *(TelveLix.LTISwitchFilter**)holder;
    }

    internal static unsafe TelveLix.LTISwitchFilter** GetSwitchFilterAddress(TelveLix.SwitchFilterPtr* holder)
    {
        return (TelveLix.LTISwitchFilter**)holder;
    }

    internal static unsafe TelveLix.DrawingFilterPtr* ConstructDrawingFilterPtr(TelveLix.DrawingFilterPtr* holder)
    {
        *(TelveLix.LTIDrawingFilter**)holder = CreateDrawingFilter();
        return holder;
    }

    internal static unsafe TelveLix.LTIDrawingFilter* GetDrawingFilter(TelveLix.DrawingFilterPtr* holder)
    {
        return *(TelveLix.LTIDrawingFilter**)holder;
    }

    internal static unsafe TelveLix.LTIDrawingFilter** GetDrawingFilterAddress(TelveLix.DrawingFilterPtr* holder)
    {
        return (TelveLix.LTIDrawingFilter**)holder;
    }

    /// <summary>
    /// Passes every argument straight to FormatMessageW, the wide-character Win32 call, and returns
    /// its result unchanged.
    /// </summary>
    internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, ushort* lpBuffer, uint nSize, sbyte** Arguments)
    {
        return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
    }

    /// <summary>
    /// This and the other Overlay mouse and key handlers return false for every position, flag set
    /// and key.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayMouseDown(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayMouseUp(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayMouseMove(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayDoubleClick(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayRightButtonDown(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayRightButtonUp(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayKeyDown(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags, int key)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OverlayKeyUp(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerPosition* viewerPos, uint flags, int key)
    {
        return false;
    }

    /// <summary>
    /// The body is empty, so nothing is drawn for any rectangle.
    /// </summary>
    internal static unsafe void OverlayDraw(TelveLix.LTIViewer.Overlay* overlay, TelveLix.ViewerRect* viewerRect)
    {
    }

    /// <summary>
    /// Same GCHandle pattern: the overlay stays alive until FreeOverlayHandle runs.
    /// </summary>
    internal static unsafe OverlayHandle* AllocOverlayHandle(OverlayHandle* handle, TelveLix.GeoViewer.Base.LTIViewer.Overlay target)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)target));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeOverlayHandle(OverlayHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Free();
        *(void**)handle = null;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.LTIViewer.Overlay GetOverlayHandleTarget(OverlayHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        return (TelveLix.GeoViewer.Base.LTIViewer.Overlay)gcHandle.Target;
    }

    /// <summary>
    /// Same GCHandle pattern: the observer stays alive until FreeObserverHandle runs.
    /// </summary>
    internal static unsafe ObserverHandle* AllocObserverHandle(ObserverHandle* handle, TelveLix.GeoViewer.Base.LTIViewer.Observer target)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)target));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeObserverHandle(ObserverHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Free();
        *(void**)handle = null;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.LTIViewer.Observer GetObserverHandleTarget(ObserverHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        return (TelveLix.GeoViewer.Base.LTIViewer.Observer)gcHandle.Target;
    }

    /// <summary>
    /// Returns 0 without looking at the reader.
    /// </summary>
    internal static unsafe uint GetViewerImagerReaderStatus(TelveLix.ViewerImagerReader* reader)
    {
        return 0u;
    }

    /// <summary>
    /// Returns null for every manager and index.
    /// </summary>
    internal static unsafe TelveLix.LTIPixelLookupTable* GetStagePixelLookupTable(TelveLix.LTIViewerImageStageManager* manager, uint index)
    {
        return null;
    }

    internal static unsafe StageManagerHandle* AllocStageManagerHandle(StageManagerHandle* handle, TelveLix.GeoViewer.Base.LTIViewerImageStageManager target)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)target));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeStageManagerHandle(StageManagerHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Free();
        *(void**)handle = null;
    }

    /// <summary>
    /// Points an existing handle at a new target instead of allocating a new one. The handle must
    /// already come from AllocStageManagerHandle, and its stored word stays the same.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe StageManagerHandle* SetStageManagerHandleTarget(StageManagerHandle* handle, TelveLix.GeoViewer.Base.LTIViewerImageStageManager target)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Target = (object)target;
        return handle;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.LTIViewerImageStageManager GetStageManagerHandleTarget(StageManagerHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        return (TelveLix.GeoViewer.Base.LTIViewerImageStageManager)gcHandle.Target;
    }

    /// <summary>
    /// Keeps the notification callback alive through a normal GCHandle until
    /// FreeNotificationCallbackHandle runs.
    /// </summary>
    internal static unsafe NotificationCallbackHandle* AllocNotificationCallbackHandle(NotificationCallbackHandle* handle, TelveLix.GeoViewer.Base.ViewerNotificationCallback target)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc((object)target));
        *(void**)handle = pointer.ToPointer();
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeNotificationCallbackHandle(NotificationCallbackHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        gcHandle.Free();
        *(void**)handle = null;
    }

    [SecuritySafeCritical]
    internal static unsafe TelveLix.GeoViewer.Base.ViewerNotificationCallback GetNotificationCallbackHandleTarget(NotificationCallbackHandle* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(void**)handle));
        return (TelveLix.GeoViewer.Base.ViewerNotificationCallback)gcHandle.Target;
    }

    /// <summary>
    /// uint.MaxValue marks that no reason has been recorded yet, so any other value counts as set.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeDllMainReasonSet()
    {
        return __native_dllmain_reason != uint.MaxValue;
    }

    /// <summary>
    /// Compares the recorded reason with 1, the Windows DLL_PROCESS_ATTACH code.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeProcessAttach()
    {
        return __native_dllmain_reason == 1u;
    }
}
