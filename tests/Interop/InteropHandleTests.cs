using System;
using _fenlaVik;
using _fenlaVik.Interfaces;
using FellowOakDicomAPIWrapper;
using Xunit;

/// <summary>
/// Each kind of native wrapper through Module1: wrap, unwrap, clone onto another wrapper and onto
/// itself, release.
/// </summary>
public unsafe class InteropHandleTests
{
    private delegate bool Wrap(object clr, void** rpWrapper);
    private delegate object Unwrap(void* cpWrapper);
    private delegate void Clone(CDicomInteropBase* instance, CDicomInteropBase* source);
    private delegate void Release(CDicomInteropBase* instance);

    private static void RoundTrip(object clr, Wrap wrap, Unwrap unwrap, Clone clone, Release release)
    {
        CDicomInteropBase first = default, second = default;
        Assert.True(wrap(clr, (void**)&first));
        Assert.Same(clr, unwrap(Module1.PeekInteropHandle(&first)));

        clone(&second, &first);
        Assert.True(Module1.GetInteropHandle(&second) != Module1.GetInteropHandle(&first));
        clone(&second, &second);
        Assert.Same(clr, unwrap(Module1.PeekInteropHandle(&second)));

        release(&first);
        Assert.True(Module1.GetInteropHandle(&first) == null);
        Assert.Same(clr, unwrap(Module1.PeekInteropHandle(&second)));
        release(&second);
        release(&second);
        Assert.True(Module1.GetInteropHandle(&second) == null);
    }

    [Fact]
    public void PrivateBlock()
    {
        RoundTrip(new DcmPrivateBlock("ACME 1.0", 0x0009), (c, r) => Module1.WrapPrivateBlock((IDcmPrivateBlock)c, r), r => Module1.UnwrapPrivateBlock(r),
            (i, s) => Module1.ClonePrivateBlock((CDcmPrivateBlock*)i, (CDcmPrivateBlock*)s), i => Module1.ReleasePrivateBlock((CDcmPrivateBlock*)i));
    }

    [Fact]
    public void Sequence()
    {
        RoundTrip(new DcmSequence((Keyword)0x00400710), (c, r) => Module1.WrapSequence((IDcmSequence)c, r), r => Module1.UnwrapSequence(r),
            (i, s) => Module1.CloneSequence((CDcmSequence*)i, (CDcmSequence*)s), Module1.ReleaseInteropBase);
    }

    [Fact]
    public void HttpTarget()
    {
        RoundTrip(new DicomHttpTarget(false), (c, r) => Module1.WrapHttpTarget((DicomHttpTarget)c, r), r => Module1.UnwrapHttpTarget(r),
            (i, s) => Module1.CloneHttpTarget((CDicomHttpTarget*)i, (CDicomHttpTarget*)s), i => Module1.ReleaseHttpTarget((CDicomHttpTarget*)i));
    }

    [Fact]
    public void NodeTarget()
    {
        RoundTrip(new DicomNodeTarget(), (c, r) => Module1.WrapNodeTarget((DicomNodeTarget)c, r), r => Module1.UnwrapNodeTarget(r),
            (i, s) => Module1.CloneNodeTarget((CDicomNodeTarget*)i, (CDicomNodeTarget*)s), i => Module1.ReleaseNodeTarget((CDicomNodeTarget*)i));
    }

    [Fact]
    public void FileTarget()
    {
        RoundTrip(new FileTarget(false, false, "."), (c, r) => Module1.WrapFileTarget((FileTarget)c, r), r => Module1.UnwrapFileTarget(r),
            (i, s) => Module1.CloneFileTarget((CFileTarget*)i, (CFileTarget*)s), i => Module1.ReleaseFileTarget((CFileTarget*)i));
    }

    /// <summary>
    /// Annotations are only wrapped; the native side disposes (release only) or deletes them.
    /// </summary>
    [Fact]
    public void Annotations_DisposeReleases_DeleteAlsoFreesTheInstance()
    {
        CWSIAnnotations onStack = default;
        Assert.True(Module1.WrapAnnotations(new WSIAnnotations(), (void**)&onStack));
        Module1.DisposeAnnotations(&onStack);
        Assert.True(Module1.GetInteropHandle((CDicomInteropBase*)&onStack) == null);

        CWSIAnnotations* onHeap = (CWSIAnnotations*)Module1.@new((ulong)sizeof(CWSIAnnotations));
        Module1.WrapAnnotations(new WSIAnnotations(), (void**)onHeap);
        Assert.True(Module1.DeleteAnnotations(onHeap, 1) == onHeap);
    }

    [Fact]
    public void ByteCounts_ThrowInsteadOfWrapping()
    {
        Assert.Equal(ulong.MaxValue / 4 * 4, Module1.ByteCountForInt32s(ulong.MaxValue / 4));
        Assert.Throws<OverflowException>(() => { Module1.AllocateUInt16Storage(null, ulong.MaxValue / 2 + 1); });
    }
}
