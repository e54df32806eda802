using System;
using System.Runtime.InteropServices;
using _fenlaVik.Interfaces;

// The native runtime pieces NativeBridge calls. All native memory comes from one allocator, the
// HGlobal heap: @new, AllocateAligned and MarshalToNativeString take from it, delete and free
// (FreeNativeBlock) give back to it.
internal partial class NativeBridge
{
    /// <summary>
    /// Native operator new. The heap's blocks are aligned for any element type.
    /// </summary>
    internal static unsafe void* @new(ulong size)
    {
        return Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
    }

    /// <summary>
    /// Sized operator delete; the size is not needed by the heap.
    /// </summary>
    internal static unsafe void delete(void* p, ulong size)
    {
        free(p);
    }

    internal static unsafe void free(void* p)
    {
        Marshal.FreeHGlobal(new IntPtr(p));
    }

    internal static unsafe void* AllocateAligned(ulong byteCount)
    {
        return @new(byteCount);
    }

    internal static ulong ByteCountForBytes(ulong count)
    {
        return count;
    }

    internal static ulong ByteCountForInt16s(ulong count)
    {
        return ByteCountFor(count, 2ul);
    }

    internal static ulong ByteCountForInt32s(ulong count)
    {
        return ByteCountFor(count, 4ul);
    }

    /// <summary>
    /// Throws, as ByteCountForDoubles does, when count * elementSize would not fit in 64 bits.
    /// </summary>
    private static ulong ByteCountFor(ulong count, ulong elementSize)
    {
        if (count > ulong.MaxValue / elementSize)
        {
            ThrowBadArrayNewLength();
        }
        return count * elementSize;
    }

    internal static void ThrowBadArrayNewLength()
    {
        throw new OverflowException("bad array new length");
    }

    internal static unsafe ushort* UInt16Forward(ushort* value)
    {
        return value;
    }

    internal static unsafe short* Int16Forward(short* value)
    {
        return value;
    }

    internal static unsafe byte* ByteForward(byte* value)
    {
        return value;
    }

    internal static unsafe sbyte* SByteForward(sbyte* value)
    {
        return value;
    }

    internal static unsafe uint* UInt32Forward(uint* value)
    {
        return value;
    }

    internal static unsafe uint* UInt32ForwardAlt(uint* value)
    {
        return value;
    }

    internal static unsafe int* Int32Forward(int* value)
    {
        return value;
    }

    internal static unsafe int* Int32ForwardAlt(int* value)
    {
        return value;
    }

    internal static unsafe ulong* UInt64Forward(ulong* value)
    {
        return value;
    }

    internal static unsafe long* Int64Forward(long* value)
    {
        return value;
    }

    internal static unsafe double* DoubleForward(double* value)
    {
        return value;
    }

    internal static unsafe double* DoubleForwardAlt(double* value)
    {
        return value;
    }

    internal static unsafe float* SingleForward(float* value)
    {
        return value;
    }

    internal static unsafe sbyte* SByteToPointer(sbyte* value)
    {
        return value;
    }

    internal static unsafe sbyte* SByteConstructNewBase(sbyte* location, sbyte* value)
    {
        return SByteConstructCopy(location, value);
    }

    /// <summary>
    /// Deleting destructor: releases the handle, and frees the instance itself when bit 0 of
    /// flags is set.
    /// </summary>
    internal static unsafe void* DeleteAnnotations(CWSIAnnotations* instance, uint flags)
    {
        ReleaseAnnotations(instance);
        if ((flags & 1) != 0)
        {
            delete(instance, (ulong)sizeof(CWSIAnnotations));
        }
        return instance;
    }

    /// <summary>
    /// A NUL-terminated UTF-16 copy from the native heap; the native caller frees it with
    /// FreeNativeBlock. The context is not used.
    /// </summary>
    internal static unsafe char* MarshalToNativeString(string value, void* context)
    {
        return (char*)Marshal.StringToHGlobalUni(value);
    }

    internal static unsafe IDcmSequence UnwrapSequence(void* cpWrapper)
    {
        return (IDcmSequence)GCHandle.FromIntPtr(new IntPtr(*(void**)cpWrapper)).Target;
    }

    /// <summary>
    /// Stores a new root with a GCHandle to clr in *rpWrapper; the root is freed again if the
    /// handle cannot be made.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapSequence(IDcmSequence clr, void** rpWrapper)
    {
        void* root = @new(8ul);
        try
        {
            *(void**)root = GCHandle.ToIntPtr(GCHandle.Alloc(clr)).ToPointer();
        }
        catch
        {
            delete(root, 8ul);
            throw;
        }
        *rpWrapper = root;
        return true;
    }

    /// <summary>
    /// Frees the handle and its root and empties the slot; an empty slot is left as it is.
    /// </summary>
    internal static unsafe void FreeInteropHandle(CDicomInteropBase* instance)
    {
        void* root = *(void**)instance;
        if (root == null)
        {
            return;
        }
        GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
        delete(root, 8ul);
        *(void**)instance = null;
    }
}
