/*
 * Runs each NativeBridge wrapper kind through one RoundTrip over wrapper structs on the stack,
 * with the bridge calls passed in as delegates that cast to the specific struct pointers.
 * Annotations are tested apart, once on the stack and once on a block from NativeBridge.@new. A
 * last test checks that byte counts throw on overflow.
 */
using System;
using _fenlaVik;
using _fenlaVik.Interfaces;
using FellowOakDicomAPIWrapper;
using Xunit;

/// <summary>
/// Each kind of native wrapper through NativeBridge: wrap, unwrap, clone onto another wrapper and onto
/// itself, release.
/// </summary>
public unsafe class InteropHandleTests
{
    /// <summary>
    /// The delegates take the base struct pointer so one RoundTrip serves every wrapper kind; each
    /// test casts it to its own struct type.
    /// </summary>
    private delegate bool Wrap(object clr, void** rpWrapper);
    private delegate object Unwrap(void* cpWrapper);
    private delegate void Clone(CDicomInteropBase* instance, CDicomInteropBase* source);
    private delegate void Release(CDicomInteropBase* instance);

    private static void RoundTrip(object clr, Wrap wrap, Unwrap unwrap, Clone clone, Release release)
    {
        CDicomInteropBase first = default, second = default;
        Assert.True(wrap(clr, (void**)&first));
        Assert.Same(clr, unwrap(NativeBridge.PeekInteropHandle(&first)));

        clone(&second, &first);
        // The clone gets a handle of its own, which is why releasing first later leaves second
        // usable.
        Assert.True(NativeBridge.GetInteropHandle(&second) != NativeBridge.GetInteropHandle(&first));
        // Cloning a wrapper onto itself keeps its object.
        clone(&second, &second);
        Assert.Same(clr, unwrap(NativeBridge.PeekInteropHandle(&second)));

        release(&first);
        Assert.True(NativeBridge.GetInteropHandle(&first) == null);
        Assert.Same(clr, unwrap(NativeBridge.PeekInteropHandle(&second)));
        release(&second);
        // A second release of the same wrapper does not throw and leaves the handle null.
        release(&second);
        Assert.True(NativeBridge.GetInteropHandle(&second) == null);
    }

    [Fact]
    public void PrivateBlock()
    {
        RoundTrip(new DcmPrivateBlock("ACME 1.0", 0x0009), (c, r) => NativeBridge.WrapPrivateBlock((IDcmPrivateBlock)c, r), r => NativeBridge.UnwrapPrivateBlock(r),
            (i, s) => NativeBridge.ClonePrivateBlock((CDcmPrivateBlock*)i, (CDcmPrivateBlock*)s), i => NativeBridge.ReleasePrivateBlock((CDcmPrivateBlock*)i));
    }

    [Fact]
    public void Sequence()
    {
        // ReleaseInteropBase already takes the base pointer, so it fits the delegate without a
        // cast.
        RoundTrip(new DcmSequence((Keyword)0x00400710), (c, r) => NativeBridge.WrapSequence((IDcmSequence)c, r), r => NativeBridge.UnwrapSequence(r),
            (i, s) => NativeBridge.CloneSequence((CDcmSequence*)i, (CDcmSequence*)s), NativeBridge.ReleaseInteropBase);
    }

    [Fact]
    public void HttpTarget()
    {
        RoundTrip(new DicomHttpTarget(false), (c, r) => NativeBridge.WrapHttpTarget((DicomHttpTarget)c, r), r => NativeBridge.UnwrapHttpTarget(r),
            (i, s) => NativeBridge.CloneHttpTarget((CDicomHttpTarget*)i, (CDicomHttpTarget*)s), i => NativeBridge.ReleaseHttpTarget((CDicomHttpTarget*)i));
    }

    [Fact]
    public void NodeTarget()
    {
        RoundTrip(new DicomNodeTarget(), (c, r) => NativeBridge.WrapNodeTarget((DicomNodeTarget)c, r), r => NativeBridge.UnwrapNodeTarget(r),
            (i, s) => NativeBridge.CloneNodeTarget((CDicomNodeTarget*)i, (CDicomNodeTarget*)s), i => NativeBridge.ReleaseNodeTarget((CDicomNodeTarget*)i));
    }

    [Fact]
    public void FileTarget()
    {
        RoundTrip(new FileTarget(false, false, "."), (c, r) => NativeBridge.WrapFileTarget((FileTarget)c, r), r => NativeBridge.UnwrapFileTarget(r),
            (i, s) => NativeBridge.CloneFileTarget((CFileTarget*)i, (CFileTarget*)s), i => NativeBridge.ReleaseFileTarget((CFileTarget*)i));
    }

    /// <summary>
    /// Annotations are only wrapped; the native side disposes (release only) or deletes them.
    /// </summary>
    [Fact]
    public void Annotations_DisposeReleases_DeleteAlsoFreesTheInstance()
    {
        CWSIAnnotations onStack = default;
        Assert.True(NativeBridge.WrapAnnotations(new WSIAnnotations(), (void**)&onStack));
        NativeBridge.DisposeAnnotations(&onStack);
        Assert.True(NativeBridge.GetInteropHandle((CDicomInteropBase*)&onStack) == null);

        // Memory for the struct comes from NativeBridge.@new, sized by sizeof; DeleteAnnotations
        // returns the same pointer.
        CWSIAnnotations* onHeap = (CWSIAnnotations*)NativeBridge.@new((ulong)sizeof(CWSIAnnotations));
        NativeBridge.WrapAnnotations(new WSIAnnotations(), (void**)onHeap);
        Assert.True(NativeBridge.DeleteAnnotations(onHeap, 1) == onHeap);
    }

    [Fact]
    public void ByteCounts_ThrowInsteadOfWrapping()
    {
        // ulong.MaxValue / 4 is the largest count whose byte count fits: times 4 it is
        // ulong.MaxValue - 3.
        Assert.Equal(ulong.MaxValue / 4 * 4, NativeBridge.ByteCountForInt32s(ulong.MaxValue / 4));
        // 2^63 UInt16 values need 2^64 bytes, one past ulong.MaxValue, which would wrap to 0; the
        // call throws OverflowException instead.
        Assert.Throws<OverflowException>(() => { NativeBridge.AllocateUInt16Storage(null, ulong.MaxValue / 2 + 1); });
    }
}
