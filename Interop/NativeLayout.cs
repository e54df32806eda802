// Native layout of the types NativeBridge is handed by the native side. They are only used through
// pointers: the std allocators are empty (C++ size 1), and every wrapper starts with the one
// pointer-sized handle slot of CDicomInteropBase (no vtable), which points to an 8-byte root block
// that holds a GCHandle to the managed object.
namespace std
{
    internal struct UInt16Allocator { }
    internal struct Int16Allocator { }
    internal struct ByteAllocator { }
    internal struct SByteAllocator { }
    internal struct UInt32Allocator { }
    internal struct UInt32AllocatorAlt { }
    internal struct Int32Allocator { }
    internal struct Int32AllocatorAlt { }
    internal struct Int64Allocator { }
    internal struct UInt64Allocator { }
    internal struct DoubleAllocator { }
    internal struct DoubleAllocatorAlt { }
    internal struct SingleAllocator { }
    internal struct AllocatorProxy { }
    internal struct _Container_base0 { }
    internal struct _Iterator_base0 { }
}

/// <summary>
/// The handle slot: the root block, or null when the wrapper is empty.
/// </summary>
internal unsafe struct CDicomInteropBase { private void* m_Root; }

internal struct INativeTarget { private CDicomInteropBase m_Base; }
internal struct INativeSource { private CDicomInteropBase m_Base; }
internal struct INativeDirectorySource { private INativeSource m_Base; }

internal struct CDcmPrivateBlock { private CDicomInteropBase m_Base; }
internal struct CDcmSequence { private CDicomInteropBase m_Base; }
internal struct CWSIAnnotations { private CDicomInteropBase m_Base; }
internal struct CDicomHttpTarget { private INativeTarget m_Base; }
internal struct CDicomNodeTarget { private INativeTarget m_Base; }
internal struct CFileTarget { private INativeTarget m_Base; }
internal struct CDirectorySource { private INativeDirectorySource m_Base; }

/// <summary>
/// The 8-byte root block: GCHandle.ToIntPtr of the handle to the managed object.
/// </summary>
internal unsafe struct PrivateBlockRoot { private void* m_Handle; }

internal unsafe struct HttpTargetRoot { private void* m_Handle; }
internal unsafe struct NodeTargetRoot { private void* m_Handle; }
internal unsafe struct DirectorySourceRoot { private void* m_Handle; }
internal unsafe struct AnnotationsRoot { private void* m_Handle; }
internal unsafe struct FileTargetRoot { private void* m_Handle; }
