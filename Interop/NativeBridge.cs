/*
 * Bridges native wrapper objects and managed objects, and supplies typed element helpers for
 * native containers. Each wrapper's first pointer-sized word holds the address of an 8-byte root
 * block. The root's first word holds the IntPtr form of a GCHandle to the managed object. The Wrap
 * methods allocate and fill that root. The Unwrap and Resolve methods follow the same chain back
 * to the object. The Clone, Release and Init methods copy, free or clear the slot, and the
 * directory-source entry points dispatch native calls through it. The element helpers allocate
 * typed storage by byte count and copy single values in place, with allocator arguments passed
 * along but never read.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using _fenlaVik;
using _fenlaVik.Interfaces;

internal partial class NativeBridge
{
    /// <summary>
    /// Writes one ushort into the slot at target, copying the element reached through
    /// UInt16Forward(value). UInt16ToPointerAlt and PlacementNew both return their pointer
    /// argument, so the write lands at target itself.
    /// </summary>
    internal static unsafe void UInt16CopyConstruct(ushort* target, ushort* value)
    {
        // IsConstantEvaluated always returns false, so only the else branch runs.
        if (IsConstantEvaluated())
        {
            ushort* source = UInt16Forward(value);
            UInt16ConstructNew(UInt16ToPointerAlt(target), source);
        }
        else
        {
            // PlacementNew does not use the 2ul size argument; it returns its location, so
            // location equals target.
            void* location = PlacementNew(2ul, UInt16ToPointerAlt(target));
            ushort* source = UInt16Forward(value);
            *(ushort*)location = *source;
        }
    }

    /// <summary>
    /// The count arrives by pointer and is read once here. AllocateUInt16Storage ignores the
    /// allocator and sizes the block from the count alone: a *count of 5 becomes
    /// ByteCountForInt16s(5) bytes requested from AllocateAligned.
    /// </summary>
    internal static unsafe ushort* UInt16AllocateArray(std.UInt16Allocator* allocator, ulong* count)
    {
        return AllocateUInt16Storage(allocator, *count);
    }

    internal static unsafe ushort* UInt16ToPointer(ushort* pointer)
    {
        return pointer;
    }

    /// <summary>
    /// The allocator parameter is not read. Construction goes through UInt16ConstructNew, which
    /// writes one ushort at pointer; the pointer it returns is discarded.
    /// </summary>
    internal static unsafe void UInt16ConstructAt(std.UInt16Allocator* allocator, ushort* pointer, ushort* value)
    {
        UInt16ConstructNew(pointer, UInt16Forward(value));
    }

    /// <summary>
    /// Iterators here are plain element pointers, so dereferencing reads the stored pointer with no
    /// bounds or null check, and a null slot yields null.
    /// </summary>
    internal static unsafe ushort* UInt16DereferenceIterator(ushort** iterator)
    {
        return *iterator;
    }

    /// <summary>
    /// The body is empty: ushort elements in the range from first to last get no per-element
    /// teardown, and this call does not release their storage.
    /// </summary>
    internal static unsafe void UInt16DestroyRange(ushort* first, ushort* last, std.UInt16Allocator* allocator)
    {
    }

    /// <summary>
    /// This is the Int16 counterpart of UInt16CopyConstruct. The branch taken at run time places a
    /// 2-byte short at target and copies the element reached through Int16Forward(value).
    /// </summary>
    internal static unsafe void Int16CopyConstruct(short* target, short* value)
    {
        if (IsConstantEvaluated())
        {
            short* source = Int16Forward(value);
            Int16ConstructNew(Int16ToPointerAlt(target), source);
        }
        else
        {
            // Int16ToPointerAlt and PlacementNew each hand back the pointer they receive, so
            // location is target.
            void* location = PlacementNew(2ul, Int16ToPointerAlt(target));
            short* source = Int16Forward(value);
            *(short*)location = *source;
        }
    }

    /// <summary>
    /// Reads *count and forwards it to AllocateInt16Storage. The allocator pointer travels along
    /// but that helper never reads it.
    /// </summary>
    internal static unsafe short* Int16AllocateArray(std.Int16Allocator* allocator, ulong* count)
    {
        return AllocateInt16Storage(allocator, *count);
    }

    internal static unsafe short* Int16ToPointer(short* pointer)
    {
        return pointer;
    }

    /// <summary>
    /// The allocator is unused; Int16ConstructNew performs the 2-byte placement copy at pointer,
    /// and its return value is dropped.
    /// </summary>
    internal static unsafe void Int16ConstructAt(std.Int16Allocator* allocator, short* pointer, short* value)
    {
        Int16ConstructNew(pointer, Int16Forward(value));
    }

    internal static unsafe short* Int16DereferenceIterator(short** iterator)
    {
        return *iterator;
    }

    /// <summary>
    /// The empty body means short ranges need no destruction step, and nothing is deallocated here.
    /// </summary>
    internal static unsafe void Int16DestroyRange(short* first, short* last, std.Int16Allocator* allocator)
    {
    }

    /// <summary>
    /// This is the byte counterpart. The live branch copies one byte into target after
    /// ByteToPointerAlt and PlacementNew pass target through unchanged.
    /// </summary>
    internal static unsafe void ByteCopyConstruct(byte* target, byte* value)
    {
        if (IsConstantEvaluated())
        {
            byte* source = ByteForward(value);
            ByteConstructNew(ByteToPointerAlt(target), source);
        }
        else
        {
            void* location = PlacementNew(1ul, ByteToPointerAlt(target));
            byte* source = ByteForward(value);
            *(byte*)location = *source;
        }
    }

    /// <summary>
    /// Forwards *count to AllocateByteStorage: a count of 16 asks AllocateAligned for
    /// ByteCountForBytes(16) bytes. The allocator is ignored.
    /// </summary>
    internal static unsafe byte* ByteAllocateArray(std.ByteAllocator* allocator, ulong* count)
    {
        return AllocateByteStorage(allocator, *count);
    }

    /// <summary>
    /// Returns its argument, so callers get the same byte address back.
    /// </summary>
    internal static unsafe byte* BytePointerIdentity(byte* pointer)
    {
        return pointer;
    }

    internal static unsafe void ByteConstructAt(std.ByteAllocator* allocator, byte* pointer, byte* value)
    {
        ByteConstructNew(pointer, ByteForward(value));
    }

    internal static unsafe byte* ByteDereferenceIterator(byte** iterator)
    {
        return *iterator;
    }

    /// <summary>
    /// Empty: byte ranges get no destruction step, and this call releases nothing.
    /// </summary>
    internal static unsafe void ByteDestroyRange(byte* first, byte* last, std.ByteAllocator* allocator)
    {
    }

    /// <summary>
    /// Has the same two-branch shape as the other CopyConstruct helpers but is routed through
    /// SByteToPointer and SByteConstructNewBase. The live branch writes one sbyte at the address
    /// SByteToPointer returns.
    /// </summary>
    internal static unsafe void SByteCopyConstruct(sbyte* target, sbyte* value)
    {
        if (IsConstantEvaluated())
        {
            sbyte* source = SByteForward(value);
            SByteConstructNewBase(SByteToPointer(target), source);
        }
        else
        {
            void* location = PlacementNew(1ul, SByteToPointer(target));
            sbyte* source = SByteForward(value);
            *(sbyte*)location = *source;
        }
    }

    /// <summary>
    /// The allocator is unused; SByteConstructNewBase writes the sbyte reached through
    /// SByteForward(value) at pointer.
    /// </summary>
    internal static unsafe void SByteConstructAt(std.SByteAllocator* allocator, sbyte* pointer, sbyte* value)
    {
        SByteConstructNewBase(pointer, SByteForward(value));
    }

    internal static unsafe sbyte* SByteDereferenceIterator(sbyte** iterator)
    {
        return *iterator;
    }

    internal static unsafe void SByteDestroyRange(sbyte* first, sbyte* last, std.SByteAllocator* allocator)
    {
    }

    /// <summary>
    /// The live branch stores one 4-byte value at target. UInt32ToPointerBase returns its argument
    /// and PlacementNew returns its location, so the copy lands at target.
    /// </summary>
    internal static unsafe void UInt32CopyConstruct(uint* target, uint* value)
    {
        if (IsConstantEvaluated())
        {
            uint* source = UInt32Forward(value);
            UInt32ConstructBase(UInt32ToPointerBase(target), source);
        }
        else
        {
            void* location = PlacementNew(4ul, UInt32ToPointerBase(target));
            uint* source = UInt32Forward(value);
            *(uint*)location = *source;
        }
    }

    /// <summary>
    /// Uses AllocateUInt32StorageAlt, the variant typed for std.UInt32Allocator.
    /// AllocateUInt32Storage takes std.UInt32AllocatorAlt instead, and both size the block with
    /// ByteCountForInt32s.
    /// </summary>
    internal static unsafe uint* UInt32AllocateArray(std.UInt32Allocator* allocator, ulong* count)
    {
        return AllocateUInt32StorageAlt(allocator, *count);
    }

    internal static unsafe uint* UInt32ToPointer(uint* pointer)
    {
        return pointer;
    }

    /// <summary>
    /// The allocator is unused; UInt32ConstructBase does the 4-byte placement copy at pointer.
    /// </summary>
    internal static unsafe void UInt32ConstructAt(std.UInt32Allocator* allocator, uint* pointer, uint* value)
    {
        UInt32ConstructBase(pointer, UInt32Forward(value));
    }

    internal static unsafe uint* UInt32DereferenceIterator(uint** iterator)
    {
        return *iterator;
    }

    /// <summary>
    /// Returns the allocator proxy pointer unchanged.
    /// </summary>
    internal static unsafe std.AllocatorProxy* AllocatorIdentity(std.AllocatorProxy* argument)
    {
        return argument;
    }

    /// <summary>
    /// Reads the pointer stored at value and passes it through UInt32ToPointerCopy, an identity
    /// step, so the result equals *value.
    /// </summary>
    internal static unsafe uint* UInt32AddressOf(uint** value)
    {
        return UInt32ToPointerCopy(*value);
    }

    /// <summary>
    /// Converts the element count to bytes with ByteCountForDoubles, which sends oversized counts
    /// to ThrowBadArrayNewLength before AllocateAligned is reached. It then casts the block to
    /// double; the allocator argument is not read. For example, count 4 requests 32 bytes.
    /// </summary>
    internal static unsafe double* AllocateDoubleStorage(std.DoubleAllocator* allocator, ulong count)
    {
        return (double*)AllocateAligned(ByteCountForDoubles(count));
    }

    /// <summary>
    /// Sizing is identical to AllocateDoubleStorage; only the allocator type differs, and that
    /// allocator is likewise unused.
    /// </summary>
    internal static unsafe double* AllocateDoubleStorageAlt(std.DoubleAllocatorAlt* allocator, ulong count)
    {
        return (double*)AllocateAligned(ByteCountForDoubles(count));
    }

    /// <summary>
    /// Sized with ByteCountForInt32s, the helper shared by the int and uint allocators; float is
    /// also a 4-byte type.
    /// </summary>
    internal static unsafe float* AllocateSingleStorage(std.SingleAllocator* allocator, ulong count)
    {
        return (float*)AllocateAligned(ByteCountForInt32s(count));
    }

    /// <summary>
    /// ulong elements are 8 bytes, like double, so this reuses ByteCountForDoubles and its overflow
    /// check: count 3 yields 24 bytes.
    /// </summary>
    internal static unsafe ulong* AllocateUInt64Storage(std.UInt64Allocator* allocator, ulong count)
    {
        return (ulong*)AllocateAligned(ByteCountForDoubles(count));
    }

    /// <summary>
    /// Uses the same 8-byte sizing as the ulong case, through ByteCountForDoubles, so count 3 again
    /// yields 24 bytes.
    /// </summary>
    internal static unsafe long* AllocateInt64Storage(std.Int64Allocator* allocator, ulong count)
    {
        return (long*)AllocateAligned(ByteCountForDoubles(count));
    }

    internal static unsafe uint* AllocateUInt32Storage(std.UInt32AllocatorAlt* allocator, ulong count)
    {
        return (uint*)AllocateAligned(ByteCountForInt32s(count));
    }

    internal static unsafe int* AllocateInt32Storage(std.Int32Allocator* allocator, ulong count)
    {
        return (int*)AllocateAligned(ByteCountForInt32s(count));
    }

    internal static unsafe int* AllocateInt32StorageAlt(std.Int32AllocatorAlt* allocator, ulong count)
    {
        return (int*)AllocateAligned(ByteCountForInt32s(count));
    }

    /// <summary>
    /// Sized by ByteCountForInt16s; the allocator is not consulted.
    /// </summary>
    internal static unsafe ushort* AllocateUInt16Storage(std.UInt16Allocator* allocator, ulong count)
    {
        return (ushort*)AllocateAligned(ByteCountForInt16s(count));
    }

    internal static unsafe short* AllocateInt16Storage(std.Int16Allocator* allocator, ulong count)
    {
        return (short*)AllocateAligned(ByteCountForInt16s(count));
    }

    /// <summary>
    /// Sized by ByteCountForBytes, then returned as a byte pointer; the allocator is not consulted.
    /// </summary>
    internal static unsafe byte* AllocateByteStorage(std.ByteAllocator* allocator, ulong count)
    {
        return (byte*)AllocateAligned(ByteCountForBytes(count));
    }

    internal static unsafe uint* AllocateUInt32StorageAlt(std.UInt32Allocator* allocator, ulong count)
    {
        return (uint*)AllocateAligned(ByteCountForInt32s(count));
    }

    internal static unsafe double* DoubleToPointer(double* value)
    {
        return value;
    }

    /// <summary>
    /// Constructs a double at location. PlacementNew returns location unchanged, one 8-byte value
    /// is copied from the element DoubleForward(value) reaches, and that same location is returned
    /// so a caller can use it directly.
    /// </summary>
    internal static unsafe double* DoubleConstructNew(double* location, double* value)
    {
        double* target = (double*)PlacementNew(8ul, location);
        double* source = DoubleForward(value);
        *target = *source;
        return target;
    }

    /// <summary>
    /// Reads the stored element pointer and returns it through DoubleToPointerAlt, which changes
    /// nothing.
    /// </summary>
    internal static unsafe double* DoubleDereferenceIterator(double** value)
    {
        return DoubleToPointerAlt(*value);
    }

    internal static unsafe double* DoublePointerIdentity(double* value)
    {
        return value;
    }

    /// <summary>
    /// Matches DoubleConstructNew except that the source passes through DoubleForwardAlt.
    /// </summary>
    internal static unsafe double* DoubleConstructAt(double* location, double* value)
    {
        double* target = (double*)PlacementNew(8ul, location);
        double* source = DoubleForwardAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe double* DoubleAddressOf(double** value)
    {
        return DoubleToPointerCopy(*value);
    }

    internal static unsafe float* SingleToPointer(float* value)
    {
        return value;
    }

    /// <summary>
    /// Placement-copies one float to location and returns location.
    /// </summary>
    internal static unsafe float* SingleConstructNew(float* location, float* value)
    {
        float* target = (float*)PlacementNew(4ul, location);
        float* source = SingleForward(value);
        *target = *source;
        return target;
    }

    /// <summary>
    /// Returns *value through SingleToPointerAlt, an identity step.
    /// </summary>
    internal static unsafe float* SingleDereferenceIterator(float** value)
    {
        return SingleToPointerAlt(*value);
    }

    internal static unsafe ulong* UInt64ToPointer(ulong* value)
    {
        return value;
    }

    /// <summary>
    /// Writes one 8-byte ulong at location from the element UInt64Forward(value) reaches, and
    /// returns location.
    /// </summary>
    internal static unsafe ulong* UInt64ConstructNew(ulong* location, ulong* value)
    {
        ulong* target = (ulong*)PlacementNew(8ul, location);
        ulong* source = UInt64Forward(value);
        *target = *source;
        return target;
    }

    internal static unsafe ulong* UInt64PointerIdentity(ulong* argument)
    {
        return argument;
    }

    /// <summary>
    /// The result is the pointer stored at value, returned unchanged.
    /// </summary>
    internal static unsafe ulong* UInt64DereferenceIterator(ulong** value)
    {
        return UInt64ToPointerAlt(*value);
    }

    internal static unsafe long* Int64ToPointer(long* value)
    {
        return value;
    }

    /// <summary>
    /// Writes one 8-byte long at location from the element Int64Forward(value) reaches, and returns
    /// location.
    /// </summary>
    internal static unsafe long* Int64ConstructNew(long* location, long* value)
    {
        long* target = (long*)PlacementNew(8ul, location);
        long* source = Int64Forward(value);
        *target = *source;
        return target;
    }

    internal static unsafe long* Int64PointerIdentity(long* argument)
    {
        return argument;
    }

    internal static unsafe long* Int64DereferenceIterator(long** value)
    {
        return Int64ToPointerAlt(*value);
    }

    internal static unsafe uint* UInt32ToPointerAlt(uint* value)
    {
        return value;
    }

    /// <summary>
    /// Uses UInt32ForwardAlt for the source. Otherwise it is the same 4-byte placement copy as
    /// UInt32ConstructBase.
    /// </summary>
    internal static unsafe uint* UInt32ConstructNew(uint* location, uint* value)
    {
        uint* target = (uint*)PlacementNew(4ul, location);
        uint* source = UInt32ForwardAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe uint* UInt32PointerIdentity(uint* argument)
    {
        return argument;
    }

    internal static unsafe uint* UInt32DereferenceIteratorAlt(uint** value)
    {
        return UInt32ToPointerCopyAlt(*value);
    }

    internal static unsafe int* Int32ToPointer(int* value)
    {
        return value;
    }

    /// <summary>
    /// Writes one int at location from Int32Forward(value), and returns location.
    /// </summary>
    internal static unsafe int* Int32ConstructNew(int* location, int* value)
    {
        int* target = (int*)PlacementNew(4ul, location);
        int* source = Int32Forward(value);
        *target = *source;
        return target;
    }

    internal static unsafe int* Int32PointerIdentity(int* argument)
    {
        return argument;
    }

    internal static unsafe int* Int32DereferenceIterator(int** value)
    {
        return Int32ToPointerCopy(*value);
    }

    internal static unsafe int* Int32ToPointerAlt(int* value)
    {
        return value;
    }

    /// <summary>
    /// Matches Int32ConstructNew but reads the source through Int32ForwardAlt.
    /// </summary>
    internal static unsafe int* Int32ConstructAt(int* location, int* value)
    {
        int* target = (int*)PlacementNew(4ul, location);
        int* source = Int32ForwardAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe int* Int32PointerIdentityAlt(int* argument)
    {
        return argument;
    }

    /// <summary>
    /// Returns *value through Int32ToPointerCopyAlt, which is an identity.
    /// </summary>
    internal static unsafe int* Int32AddressOf(int** value)
    {
        return Int32ToPointerCopyAlt(*value);
    }

    internal static unsafe ushort* UInt16ToPointerAlt(ushort* value)
    {
        return value;
    }

    /// <summary>
    /// The 2-byte placement copy used by UInt16CopyConstruct and UInt16ConstructAt; it returns
    /// location.
    /// </summary>
    internal static unsafe ushort* UInt16ConstructNew(ushort* location, ushort* value)
    {
        ushort* target = (ushort*)PlacementNew(2ul, location);
        ushort* source = UInt16Forward(value);
        *target = *source;
        return target;
    }

    internal static unsafe ushort* UInt16PointerIdentityAlt(ushort* argument)
    {
        return argument;
    }

    internal static unsafe ushort* UInt16AddressOf(ushort** value)
    {
        return UInt16ToPointerCopy(*value);
    }

    internal static unsafe short* Int16ToPointerAlt(short* value)
    {
        return value;
    }

    /// <summary>
    /// The Int16 equivalent of UInt16ConstructNew; it returns location after the 2-byte copy.
    /// </summary>
    internal static unsafe short* Int16ConstructNew(short* location, short* value)
    {
        short* target = (short*)PlacementNew(2ul, location);
        short* source = Int16Forward(value);
        *target = *source;
        return target;
    }

    internal static unsafe short* Int16PointerIdentityAlt(short* argument)
    {
        return argument;
    }

    internal static unsafe short* Int16AddressOf(short** value)
    {
        return Int16ToPointerCopy(*value);
    }

    internal static unsafe byte* ByteToPointerAlt(byte* value)
    {
        return value;
    }

    /// <summary>
    /// Writes a single byte at location and returns location.
    /// </summary>
    internal static unsafe byte* ByteConstructNew(byte* location, byte* value)
    {
        byte* target = (byte*)PlacementNew(1ul, location);
        byte* source = ByteForward(value);
        *target = *source;
        return target;
    }

    internal static unsafe byte* BytePointerIdentityAlt(byte* argument)
    {
        return argument;
    }

    internal static unsafe byte* ByteAddressOf(byte** value)
    {
        return ByteToPointerCopy(*value);
    }

    internal static unsafe sbyte* SBytePointerIdentity(sbyte* argument)
    {
        return argument;
    }

    /// <summary>
    /// Returns *value via SByteToPointerCopy.
    /// </summary>
    internal static unsafe sbyte* SByteAddressOf(sbyte** value)
    {
        return SByteToPointerCopy(*value);
    }

    internal static unsafe uint* UInt32ToPointerBase(uint* value)
    {
        return value;
    }

    /// <summary>
    /// Shared by UInt32CopyConstruct and UInt32ConstructAt. It returns location after copying the
    /// uint reached through UInt32Forward(value).
    /// </summary>
    internal static unsafe uint* UInt32ConstructBase(uint* location, uint* value)
    {
        uint* target = (uint*)PlacementNew(4ul, location);
        uint* source = UInt32Forward(value);
        *target = *source;
        return target;
    }

    internal static unsafe uint* UInt32PointerIdentityBase(uint* argument)
    {
        return argument;
    }

    internal static unsafe uint* UInt32ToPointerCopy(uint* value)
    {
        return value;
    }

    /// <summary>
    /// 2305843009213693951 is 2^61 - 1, the largest count whose product with 8 still fits in a
    /// ulong; larger counts are passed to ThrowBadArrayNewLength. For example, count 10 returns 80,
    /// while count 2^61 fails the check.
    /// </summary>
    internal static ulong ByteCountForDoubles(ulong count)
    {
        if (count > 2305843009213693951ul)
        {
            ThrowBadArrayNewLength();
        }
        // At the limit the product is exact: (2^61 - 1) * 8 = 2^64 - 8, which is ulong.MaxValue -
        // 7.
        return count * 8ul;
    }

    internal static unsafe double* DoubleToPointerAlt(double* value)
    {
        return value;
    }

    internal static unsafe double* DoublePointerIdentityAlt(double* argument)
    {
        return argument;
    }

    /// <summary>
    /// Assigning into allocator storage ignores the allocator. DoubleConstructCopy placement-copies
    /// one double from value into pointer.
    /// </summary>
    internal static unsafe void DoubleAssignAt(std.DoubleAllocator* allocator, double* pointer, double* value)
    {
        DoubleConstructCopy(pointer, DoublePointerIdentityAlt(value));
    }

    internal static unsafe double* DoubleToPointerCopy(double* value)
    {
        return value;
    }

    internal static unsafe double* DoublePointerIdentityCopy(double* argument)
    {
        return argument;
    }

    /// <summary>
    /// The Alt allocator variant of DoubleAssignAt; it copies through DoubleConstructCopyAlt.
    /// </summary>
    internal static unsafe void DoubleAssignAtAlt(std.DoubleAllocatorAlt* allocator, double* pointer, double* value)
    {
        DoubleConstructCopyAlt(pointer, DoublePointerIdentityCopy(value));
    }

    internal static unsafe float* SingleToPointerAlt(float* value)
    {
        return value;
    }

    internal static unsafe float* SinglePointerIdentityAlt(float* argument)
    {
        return argument;
    }

    /// <summary>
    /// Copies one float into pointer with SingleConstructCopy; the allocator is not read.
    /// </summary>
    internal static unsafe void SingleAssignAt(std.SingleAllocator* allocator, float* pointer, float* value)
    {
        SingleConstructCopy(pointer, SinglePointerIdentityAlt(value));
    }

    internal static unsafe ulong* UInt64ToPointerAlt(ulong* value)
    {
        return value;
    }

    internal static unsafe ulong* UInt64PointerIdentityAlt(ulong* argument)
    {
        return argument;
    }

    /// <summary>
    /// Copies one ulong into pointer with UInt64ConstructCopy; the allocator is not read.
    /// </summary>
    internal static unsafe void UInt64AssignAt(std.UInt64Allocator* allocator, ulong* pointer, ulong* value)
    {
        UInt64ConstructCopy(pointer, UInt64PointerIdentityAlt(value));
    }

    internal static unsafe long* Int64ToPointerAlt(long* value)
    {
        return value;
    }

    internal static unsafe long* Int64PointerIdentityAlt(long* argument)
    {
        return argument;
    }

    /// <summary>
    /// Copies one long into pointer with Int64ConstructCopy; the allocator is not read.
    /// </summary>
    internal static unsafe void Int64AssignAt(std.Int64Allocator* allocator, long* pointer, long* value)
    {
        Int64ConstructCopy(pointer, Int64PointerIdentityAlt(value));
    }

    internal static unsafe uint* UInt32ToPointerCopyAlt(uint* value)
    {
        return value;
    }

    internal static unsafe uint* UInt32PointerIdentityCopy(uint* argument)
    {
        return argument;
    }

    /// <summary>
    /// Takes std.UInt32AllocatorAlt; UInt32AssignAtAlt is the std.UInt32Allocator variant. Both
    /// write one uint at pointer.
    /// </summary>
    internal static unsafe void UInt32AssignAt(std.UInt32AllocatorAlt* allocator, uint* pointer, uint* value)
    {
        UInt32ConstructCopy(pointer, UInt32PointerIdentityCopy(value));
    }

    internal static unsafe int* Int32ToPointerCopy(int* value)
    {
        return value;
    }

    internal static unsafe int* Int32PointerIdentityCopy(int* argument)
    {
        return argument;
    }

    /// <summary>
    /// Copies one int into pointer with Int32ConstructCopy; the allocator is not read.
    /// </summary>
    internal static unsafe void Int32AssignAt(std.Int32Allocator* allocator, int* pointer, int* value)
    {
        Int32ConstructCopy(pointer, Int32PointerIdentityCopy(value));
    }

    internal static unsafe int* Int32ToPointerCopyAlt(int* value)
    {
        return value;
    }

    internal static unsafe int* Int32PointerIdentityCopyAlt(int* argument)
    {
        return argument;
    }

    internal static unsafe void Int32AssignAtAlt(std.Int32AllocatorAlt* allocator, int* pointer, int* value)
    {
        Int32ConstructCopyAlt(pointer, Int32PointerIdentityCopyAlt(value));
    }

    internal static unsafe ushort* UInt16ToPointerCopy(ushort* value)
    {
        return value;
    }

    internal static unsafe ushort* UInt16PointerIdentityCopy(ushort* argument)
    {
        return argument;
    }

    /// <summary>
    /// Copies one ushort into pointer with UInt16ConstructCopy; the allocator is not read.
    /// </summary>
    internal static unsafe void UInt16AssignAt(std.UInt16Allocator* allocator, ushort* pointer, ushort* value)
    {
        UInt16ConstructCopy(pointer, UInt16PointerIdentityCopy(value));
    }

    internal static unsafe short* Int16ToPointerCopy(short* value)
    {
        return value;
    }

    internal static unsafe short* Int16PointerIdentityCopy(short* argument)
    {
        return argument;
    }

    internal static unsafe void Int16AssignAt(std.Int16Allocator* allocator, short* pointer, short* value)
    {
        Int16ConstructCopy(pointer, Int16PointerIdentityCopy(value));
    }

    internal static unsafe byte* ByteToPointerCopy(byte* value)
    {
        return value;
    }

    internal static unsafe byte* BytePointerIdentityCopy(byte* argument)
    {
        return argument;
    }

    /// <summary>
    /// Copies one byte into pointer with ByteConstructCopy; the allocator is not read.
    /// </summary>
    internal static unsafe void ByteAssignAt(std.ByteAllocator* allocator, byte* pointer, byte* value)
    {
        ByteConstructCopy(pointer, BytePointerIdentityCopy(value));
    }

    internal static unsafe sbyte* SByteToPointerCopy(sbyte* value)
    {
        return value;
    }

    internal static unsafe sbyte* SBytePointerIdentityCopy(sbyte* argument)
    {
        return argument;
    }

    /// <summary>
    /// Copies one sbyte into pointer with SByteConstructCopy; the allocator is not read.
    /// </summary>
    internal static unsafe void SByteAssignAt(std.SByteAllocator* allocator, sbyte* pointer, sbyte* value)
    {
        SByteConstructCopy(pointer, SBytePointerIdentityCopy(value));
    }

    internal static unsafe uint* UInt32PointerIdentityCopyAlt(uint* argument)
    {
        return argument;
    }

    internal static unsafe void UInt32AssignAtAlt(std.UInt32Allocator* allocator, uint* pointer, uint* value)
    {
        UInt32ConstructCopyAlt(pointer, UInt32PointerIdentityCopyAlt(value));
    }

    /// <summary>
    /// Unlike DoubleConstructNew, the source goes through DoublePointerIdentityAlt rather than
    /// DoubleForward. It returns location after the 8-byte copy.
    /// </summary>
    internal static unsafe double* DoubleConstructCopy(double* location, double* value)
    {
        double* target = (double*)PlacementNew(8ul, location);
        double* source = DoublePointerIdentityAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe double* DoubleConstructCopyAlt(double* location, double* value)
    {
        double* target = (double*)PlacementNew(8ul, location);
        double* source = DoublePointerIdentityCopy(value);
        *target = *source;
        return target;
    }

    internal static unsafe float* SingleConstructCopy(float* location, float* value)
    {
        float* target = (float*)PlacementNew(4ul, location);
        float* source = SinglePointerIdentityAlt(value);
        *target = *source;
        return target;
    }

    /// <summary>
    /// Copies one ulong read through an identity helper into location, and returns location.
    /// </summary>
    internal static unsafe ulong* UInt64ConstructCopy(ulong* location, ulong* value)
    {
        ulong* target = (ulong*)PlacementNew(8ul, location);
        ulong* source = UInt64PointerIdentityAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe long* Int64ConstructCopy(long* location, long* value)
    {
        long* target = (long*)PlacementNew(8ul, location);
        long* source = Int64PointerIdentityAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe uint* UInt32ConstructCopy(uint* location, uint* value)
    {
        uint* target = (uint*)PlacementNew(4ul, location);
        uint* source = UInt32PointerIdentityCopy(value);
        *target = *source;
        return target;
    }

    /// <summary>
    /// Copies one int read through Int32PointerIdentityCopy into location, and returns location.
    /// </summary>
    internal static unsafe int* Int32ConstructCopy(int* location, int* value)
    {
        int* target = (int*)PlacementNew(4ul, location);
        int* source = Int32PointerIdentityCopy(value);
        *target = *source;
        return target;
    }

    internal static unsafe int* Int32ConstructCopyAlt(int* location, int* value)
    {
        int* target = (int*)PlacementNew(4ul, location);
        int* source = Int32PointerIdentityCopyAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe ushort* UInt16ConstructCopy(ushort* location, ushort* value)
    {
        ushort* target = (ushort*)PlacementNew(2ul, location);
        ushort* source = UInt16PointerIdentityCopy(value);
        *target = *source;
        return target;
    }

    internal static unsafe short* Int16ConstructCopy(short* location, short* value)
    {
        short* target = (short*)PlacementNew(2ul, location);
        short* source = Int16PointerIdentityCopy(value);
        *target = *source;
        return target;
    }

    /// <summary>
    /// Copies one byte read through BytePointerIdentityCopy into location, and returns location.
    /// </summary>
    internal static unsafe byte* ByteConstructCopy(byte* location, byte* value)
    {
        byte* target = (byte*)PlacementNew(1ul, location);
        byte* source = BytePointerIdentityCopy(value);
        *target = *source;
        return target;
    }

    internal static unsafe sbyte* SByteConstructCopy(sbyte* location, sbyte* value)
    {
        sbyte* target = (sbyte*)PlacementNew(1ul, location);
        sbyte* source = SBytePointerIdentityCopy(value);
        *target = *source;
        return target;
    }

    internal static unsafe uint* UInt32ConstructCopyAlt(uint* location, uint* value)
    {
        uint* target = (uint*)PlacementNew(4ul, location);
        uint* source = UInt32PointerIdentityCopyAlt(value);
        *target = *source;
        return target;
    }

    internal static unsafe float* SinglePointerIdentity(float* argument)
    {
        return argument;
    }

    internal static unsafe double* DoublePointerIdentity2(double* argument)
    {
        return argument;
    }

    internal static unsafe double* DoublePointerIdentityExtra(double* argument)
    {
        return argument;
    }

    internal static unsafe void* AllocateBytes(ulong byteCount)
    {
        return @new(byteCount);
    }

    /// <summary>
    /// Returns null whatever iterator is passed, so iterators of this kind report no owning
    /// container.
    /// </summary>
    internal static unsafe std._Container_base0* NullContainerBase(std._Iterator_base0* iterator)
    {
        return null;
    }

    /// <summary>
    /// Touches and allocates no memory: size is ignored and location is returned. That is why every
    /// ConstructNew and ConstructCopy helper writes its element through the returned pointer
    /// itself.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* location)
    {
        return location;
    }

    internal static long MaxInt64Value()
    {
        return long.MaxValue;
    }

    /// <summary>
    /// The U1 attribute marshals the bool return as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsConstantEvaluated()
    {
        return false;
    }

    /// <summary>
    /// Empty: there is no container bookkeeping to reset.
    /// </summary>
    internal static unsafe void ResetContainerBase(std._Container_base0* container)
    {
    }

    /// <summary>
    /// Empty: the iterator is not attached to the container argument.
    /// </summary>
    internal static unsafe void ResetIteratorBase(std._Iterator_base0* iterator, void* container)
    {
    }

    /// <summary>
    /// A private block wrapper is released by freeing the handle held in its first slot.
    /// </summary>
    internal static unsafe void ReleasePrivateBlock(CDcmPrivateBlock* instance)
    {
        ReleaseInteropBase((CDicomInteropBase*)instance);
    }

    /// <summary>
    /// Copies crSource's managed object into instance so that each wrapper holds its own handle to
    /// the same object, then returns instance.
    /// </summary>
    internal static unsafe CDcmPrivateBlock* ClonePrivateBlock(CDcmPrivateBlock* instance, CDcmPrivateBlock* crSource)
    {
        // The source slot is only peeked, so crSource keeps its handle. The managed object sits in
        // a local before FreeInteropHandle runs on the destination, so copying a wrapper onto
        // itself does not depend on the slot being freed.
        IDcmPrivateBlock source = UnwrapPrivateBlock(PeekInteropHandle((CDicomInteropBase*)crSource));
        FreeInteropHandle((CDicomInteropBase*)instance);
        // A fresh root and GCHandle are written into instance's first slot; the bool that
        // WrapPrivateBlock returns is not checked.
        WrapPrivateBlock(source, (void**)instance);
        return instance;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapPrivateBlock(IDcmPrivateBlock clr, void** rpWrapper)
    {
        PrivateBlockRoot* block = (PrivateBlockRoot*)@new(8ul);
        bool constructed = false;
        PrivateBlockRoot* root;
        try
        {
            root = block != null ? PinPrivateBlock(block, clr) : null;
            // This flag is set only after PinPrivateBlock returns. If GCHandle.Alloc throws, the
            // flag stays false and the finally block passes the 8 bytes to delete before the
            // exception propagates.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, 8ul);
            }
        }
        *rpWrapper = root;
        // True is returned on every path that reaches this line, including a null root.
        return true;
    }

    /// <summary>
    /// The argument is the root address a Wrap call stored, not the GCHandle itself.
    /// </summary>
    internal static unsafe IDcmPrivateBlock UnwrapPrivateBlock(void* cpWrapper)
    {
        return ResolvePrivateBlock((PrivateBlockRoot*)cpWrapper);
    }

    [SecuritySafeCritical]
    internal static unsafe IDcmPrivateBlock ResolvePrivateBlock(PrivateBlockRoot* root)
    {
        // The root's first word is the IntPtr form of the GCHandle. GCHandle.FromIntPtr throws
        // InvalidOperationException when that word is zero, and the cast throws
        // InvalidCastException when the target is another type.
        IntPtr pointer = new IntPtr(*(void**)root);
        GCHandle handle = GCHandle.FromIntPtr(pointer);
        return (IDcmPrivateBlock)handle.Target;
    }

    /// <summary>
    /// GCHandle.Alloc with no type argument makes a Normal handle, which keeps value reachable
    /// until the handle is freed but does not fix its address in memory.
    /// </summary>
    internal static unsafe PrivateBlockRoot* PinPrivateBlock(PrivateBlockRoot* root, IDcmPrivateBlock value)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc(value));
        *(void**)root = pointer.ToPointer();
        return root;
    }

    /// <summary>
    /// Follows ClonePrivateBlock's order of resolve, free, re-wrap for sequence wrappers, relying
    /// on UnwrapSequence and WrapSequence.
    /// </summary>
    internal static unsafe CDcmSequence* CloneSequence(CDcmSequence* instance, CDcmSequence* crSource)
    {
        IDcmSequence source = UnwrapSequence(PeekInteropHandle((CDicomInteropBase*)crSource));
        FreeInteropHandle((CDicomInteropBase*)instance);
        WrapSequence(source, (void**)instance);
        return instance;
    }

    /// <summary>
    /// Only clears the handle slot; there is no reference counting.
    /// </summary>
    internal static unsafe INativeTarget* InitNativeTarget(INativeTarget* instance)
    {
        ClearInteropBase((CDicomInteropBase*)instance);
        return instance;
    }

    /// <summary>
    /// Target wrappers use the interop base layout, so releasing one frees the handle in its first
    /// slot.
    /// </summary>
    internal static unsafe void ReleaseNativeTarget(INativeTarget* instance)
    {
        ReleaseInteropBase((CDicomInteropBase*)instance);
    }

    /// <summary>
    /// An HTTP target is released as a generic native target, which ends in ReleaseInteropBase.
    /// </summary>
    internal static unsafe void ReleaseHttpTarget(CDicomHttpTarget* instance)
    {
        ReleaseNativeTarget((INativeTarget*)instance);
    }

    internal static unsafe CDicomHttpTarget* CloneHttpTarget(CDicomHttpTarget* instance, CDicomHttpTarget* crSource)
    {
        // Reads crSource without disturbing it, then replaces instance's handle with a new one for
        // the same DicomHttpTarget.
        DicomHttpTarget source = UnwrapHttpTarget(PeekInteropHandle((CDicomInteropBase*)crSource));
        FreeInteropHandle((CDicomInteropBase*)instance);
        WrapHttpTarget(source, (void**)instance);
        return instance;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapHttpTarget(DicomHttpTarget clr, void** rpWrapper)
    {
        // Has the same allocate, pin and clean-up-on-throw pattern as WrapPrivateBlock, typed for
        // DicomHttpTarget; a null block leaves *rpWrapper null.
        HttpTargetRoot* block = (HttpTargetRoot*)@new(8ul);
        bool constructed = false;
        HttpTargetRoot* root;
        try
        {
            root = block != null ? PinHttpTarget(block, clr) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, 8ul);
            }
        }
        *rpWrapper = root;
        return true;
    }

    internal static unsafe DicomHttpTarget UnwrapHttpTarget(void* cpWrapper)
    {
        return ResolveHttpTarget((HttpTargetRoot*)cpWrapper);
    }

    [SecuritySafeCritical]
    internal static unsafe DicomHttpTarget ResolveHttpTarget(HttpTargetRoot* root)
    {
        // The first word of the root is the handle's IntPtr; a zero word makes FromIntPtr throw.
        IntPtr pointer = new IntPtr(*(void**)root);
        GCHandle handle = GCHandle.FromIntPtr(pointer);
        return (DicomHttpTarget)handle.Target;
    }

    internal static unsafe HttpTargetRoot* PinHttpTarget(HttpTargetRoot* root, DicomHttpTarget value)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc(value));
        *(void**)root = pointer.ToPointer();
        return root;
    }

    internal static unsafe void ReleaseNodeTarget(CDicomNodeTarget* instance)
    {
        ReleaseNativeTarget((INativeTarget*)instance);
    }

    internal static unsafe CDicomNodeTarget* CloneNodeTarget(CDicomNodeTarget* instance, CDicomNodeTarget* crSource)
    {
        // Has the same resolve-before-free order as the other Clone methods, so a wrapper copied
        // onto itself still ends with a valid handle.
        DicomNodeTarget source = UnwrapNodeTarget(PeekInteropHandle((CDicomInteropBase*)crSource));
        FreeInteropHandle((CDicomInteropBase*)instance);
        WrapNodeTarget(source, (void**)instance);
        return instance;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapNodeTarget(DicomNodeTarget clr, void** rpWrapper)
    {
        // Has the same root allocation and failure handling as the other Wrap methods, holding a
        // DicomNodeTarget.
        NodeTargetRoot* block = (NodeTargetRoot*)@new(8ul);
        bool constructed = false;
        NodeTargetRoot* root;
        try
        {
            root = block != null ? PinNodeTarget(block, clr) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, 8ul);
            }
        }
        *rpWrapper = root;
        return true;
    }

    internal static unsafe DicomNodeTarget UnwrapNodeTarget(void* cpWrapper)
    {
        return ResolveNodeTarget((NodeTargetRoot*)cpWrapper);
    }

    [SecuritySafeCritical]
    internal static unsafe DicomNodeTarget ResolveNodeTarget(NodeTargetRoot* root)
    {
        IntPtr pointer = new IntPtr(*(void**)root);
        GCHandle handle = GCHandle.FromIntPtr(pointer);
        return (DicomNodeTarget)handle.Target;
    }

    internal static unsafe NodeTargetRoot* PinNodeTarget(NodeTargetRoot* root, DicomNodeTarget value)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc(value));
        *(void**)root = pointer.ToPointer();
        return root;
    }

    internal static unsafe INativeSource* InitNativeSource(INativeSource* instance)
    {
        // Nulls the handle slot, so a later AssignInteropHandle finds nothing to free.
        ClearInteropBase((CDicomInteropBase*)instance);
        return instance;
    }

    internal static unsafe void ReleaseNativeSource(INativeSource* instance)
    {
        ReleaseInteropBase((CDicomInteropBase*)instance);
    }

    internal static unsafe INativeDirectorySource* InitNativeDirectorySource(INativeDirectorySource* instance)
    {
        // Directory sources initialise through the source base, which clears the same first slot.
        InitNativeSource((INativeSource*)instance);
        return instance;
    }

    internal static unsafe void ReleaseNativeDirectorySource(INativeDirectorySource* instance)
    {
        ReleaseNativeSource((INativeSource*)instance);
    }

    internal static unsafe void ReleaseAnnotations(CWSIAnnotations* instance)
    {
        ReleaseInteropBase((CDicomInteropBase*)instance);
    }

    internal static unsafe void DisposeAnnotations(CWSIAnnotations* instance)
    {
        // Passes 0 as the second argument to DeleteAnnotations.
        DeleteAnnotations(instance, 0);
    }

    internal static unsafe void ReleaseDirectorySource(CDirectorySource* instance)
    {
        // Release goes up the chain from directory source to native source to interop base, ending
        // in FreeInteropHandle.
        ReleaseNativeDirectorySource((INativeDirectorySource*)instance);
    }

    internal static unsafe int IsIncrementalMode(CDirectorySource* instance, bool* IsIncrementalPtr)
    {
        *IsIncrementalPtr = UnwrapDirectorySource(*(void**)instance).IsIncrementalMortonCode();
        return 0;
    }

    internal static unsafe int CloseDirectorySource(CDirectorySource* instance)
    {
        // Any exception from Close propagates to the caller; 0 is returned only after a normal
        // return.
        UnwrapDirectorySource(*(void**)instance).Close();
        return 0;
    }

    internal static unsafe int GetGreaterOpenedZoomlevelIndex(CDirectorySource* instance)
    {
        // Returns the managed index directly rather than a status code.
        return UnwrapDirectorySource(*(void**)instance).GetGreaterOpenedZoomlevelIndex();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool PreLoadNextChunk(CDirectorySource* instance, int FocusId, int Zoomlevel)
    {
        // FocusId and Zoomlevel are passed straight through; the bool result is marshalled as one
        // byte.
        return UnwrapDirectorySource(*(void**)instance).PreLoadNextChunk(FocusId, Zoomlevel);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValidSlideSize(CDirectorySource* instance)
    {
        return UnwrapDirectorySource(*(void**)instance).GetIsValidSlideSize();
    }

    internal static unsafe ulong GetSlideSize(CDirectorySource* instance)
    {
        return UnwrapDirectorySource(*(void**)instance).GetSlideSize();
    }

    internal static unsafe char* GetSlideUid(CDirectorySource* instance)
    {
        // The managed slide UID string is converted by MarshalToNativeString with a null second
        // argument, and that char pointer is what native callers receive.
        return MarshalToNativeString(UnwrapDirectorySource(*(void**)instance).GetSlideUID(), null);
    }

    internal static unsafe void SetPreReading(CDirectorySource* instance, [MarshalAs(UnmanagedType.U1)] bool IsTurnedOn)
    {
        // Sets IsPreReading on the managed object; no status is returned.
        UnwrapDirectorySource(*(void**)instance).IsPreReading = IsTurnedOn;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapDirectorySource(DirectorySource clr, void** rpWrapper)
    {
        // Has the same allocate, pin and delete-on-throw pattern, rooting a DirectorySource that
        // the entry points above later resolve.
        DirectorySourceRoot* block = (DirectorySourceRoot*)@new(8ul);
        bool constructed = false;
        DirectorySourceRoot* root;
        try
        {
            root = block != null ? PinDirectorySource(block, clr) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, 8ul);
            }
        }
        *rpWrapper = root;
        return true;
    }

    internal static unsafe DirectorySource UnwrapDirectorySource(void* cpWrapper)
    {
        return ResolveDirectorySource((DirectorySourceRoot*)cpWrapper);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapAnnotations(WSIAnnotations clr, void** rpWrapper)
    {
        // Has the same pattern for WSIAnnotations, with PinAnnotations filling the root.
        AnnotationsRoot* block = (AnnotationsRoot*)@new(8ul);
        bool constructed = false;
        AnnotationsRoot* root;
        try
        {
            root = block != null ? PinAnnotations(block, clr) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, 8ul);
            }
        }
        *rpWrapper = root;
        return true;
    }

    internal static unsafe AnnotationsRoot* PinAnnotations(AnnotationsRoot* root, WSIAnnotations value)
    {
        // Roots value with a Normal GCHandle and stores its IntPtr in the root's first word.
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc(value));
        *(void**)root = pointer.ToPointer();
        return root;
    }

    [SecuritySafeCritical]
    internal static unsafe DirectorySource ResolveDirectorySource(DirectorySourceRoot* root)
    {
        // If the slot was never wrapped, this word is zero and FromIntPtr throws.
        IntPtr pointer = new IntPtr(*(void**)root);
        GCHandle handle = GCHandle.FromIntPtr(pointer);
        return (DirectorySource)handle.Target;
    }

    internal static unsafe DirectorySourceRoot* PinDirectorySource(DirectorySourceRoot* root, DirectorySource value)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc(value));
        *(void**)root = pointer.ToPointer();
        return root;
    }

    internal static unsafe void ReleaseFileTarget(CFileTarget* instance)
    {
        ReleaseNativeTarget((INativeTarget*)instance);
    }

    internal static unsafe CFileTarget* CloneFileTarget(CFileTarget* instance, CFileTarget* crSource)
    {
        // Has the same resolve, free and re-wrap order as the other Clone methods, for FileTarget.
        FileTarget source = UnwrapFileTarget(PeekInteropHandle((CDicomInteropBase*)crSource));
        FreeInteropHandle((CDicomInteropBase*)instance);
        WrapFileTarget(source, (void**)instance);
        return instance;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WrapFileTarget(FileTarget clr, void** rpWrapper)
    {
        // Has the same root allocation and failure handling, rooting a FileTarget.
        FileTargetRoot* block = (FileTargetRoot*)@new(8ul);
        bool constructed = false;
        FileTargetRoot* root;
        try
        {
            root = block != null ? PinFileTarget(block, clr) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, 8ul);
            }
        }
        *rpWrapper = root;
        return true;
    }

    internal static unsafe FileTarget UnwrapFileTarget(void* cpWrapper)
    {
        return ResolveFileTarget((FileTargetRoot*)cpWrapper);
    }

    [SecuritySafeCritical]
    internal static unsafe FileTarget ResolveFileTarget(FileTargetRoot* root)
    {
        IntPtr pointer = new IntPtr(*(void**)root);
        GCHandle handle = GCHandle.FromIntPtr(pointer);
        return (FileTarget)handle.Target;
    }

    internal static unsafe FileTargetRoot* PinFileTarget(FileTargetRoot* root, FileTarget value)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc(value));
        *(void**)root = pointer.ToPointer();
        return root;
    }

    internal static unsafe CDicomInteropBase* ClearInteropBase(CDicomInteropBase* instance)
    {
        *(void**)instance = null;
        return instance;
    }

    internal static unsafe void ReleaseInteropBase(CDicomInteropBase* instance)
    {
        FreeInteropHandle(instance);
    }

    internal static unsafe void AssignInteropHandle(CDicomInteropBase* instance, void* pClr)
    {
        // FreeInteropHandle runs only when the slot is non-null, so assigning over a cleared
        // wrapper skips it. pClr is then stored as the new slot value.
        if (*(void**)instance != null)
        {
            FreeInteropHandle(instance);
        }
        *(void**)instance = pClr;
    }

    internal static unsafe void* GetInteropHandle(CDicomInteropBase* instance)
    {
        // Returns the raw slot contents, which is the root address.
        return *(void**)instance;
    }

    internal static unsafe void* PeekInteropHandle(CDicomInteropBase* instance)
    {
        // Identical read to GetInteropHandle; the Clone methods use this form to read the source
        // slot without changing it.
        return *(void**)instance;
    }

    internal static unsafe void FreeNativeBlock(void* Ptr)
    {
        // Hands Ptr to free.
        free(Ptr);
    }
}
