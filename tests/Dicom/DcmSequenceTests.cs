/*
 * Tests DcmSequence and DcmHugeSequence. Size changes in nested items add up through every
 * enclosing sequence and data set, and they stop once an item is removed or cleared. An empty
 * sequence counts as 16 bytes. The huge sequence pulls its items from a getter callback until the
 * getter reports the concatenation limit. It stores only the items the getter does not mark
 * dontStore, and it can turn frame geometry into per-frame functional groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _fenlaVik;
using _fenlaVik.Interfaces;
using FellowOakDicom;
using FellowOakDicomAPIWrapper;
using Xunit;

public class DcmSequenceTests
{
    /// <summary>
    /// Keywords are the tag numbers as group then element, here (0040,0710) and (5200,9229).
    /// </summary>
    private const Keyword PlanePositionSlideSequence = (Keyword)0x00400710;
    private const Keyword SharedFunctionalGroupsSequence = (Keyword)0x52009229;

    private static DcmDataSet Item(string instanceUid)
    {
        DcmDataSet ds = new DcmDataSet();
        ds.Set(0x0008, 0x0018, instanceUid);
        return ds;
    }

    [Fact]
    public void SizeChanges_ReachEveryParent_UntilTheItemIsRemoved()
    {
        DcmDataSet plane = new DcmDataSet();
        DcmSequence planes = new DcmSequence(PlanePositionSlideSequence);
        planes.Add(plane);
        DcmDataSet groups = new DcmDataSet();
        groups.Set(0x0040, 0x0710, planes);
        DcmSequence shared = new DcmSequence(SharedFunctionalGroupsSequence);
        shared.Add(groups);
        ulong sharedSize = shared.OverEstimatedSize;

        plane.Set(0x0040, 0x072A, "1.5", VR: "DS");
        ulong growth = plane.AccumulatedSizeChanges;

        Assert.True(growth > 0);
        // planes is 16 plus the item's accumulated changes, so the empty item added nothing before
        // the set. The same growth reaches shared through groups.
        Assert.Equal(16 + growth, planes.OverEstimatedSize);
        Assert.Equal(sharedSize + growth, shared.OverEstimatedSize);
        // The indexer hands back the same underlying DicomDataset that was added, not a copy.
        Assert.Same((DicomDataset)groups, (DicomDataset)(DcmDataSet)shared[0]);

        Assert.True(shared.Remove(groups));
        Assert.Equal(0, shared.Count);
        // After removal only the empty sequence's 16 bytes remain. A later change in the removed
        // branch no longer reaches shared.
        Assert.Equal(16ul, shared.OverEstimatedSize);
        plane.Set(0x0040, 0x073A, "2.5", VR: "DS");
        Assert.Equal(16ul, shared.OverEstimatedSize);
    }

    [Fact]
    public void Clear_EmptiesTheSequence_AndShrinksItsParent()
    {
        DcmSequence sequence = new DcmSequence(SharedFunctionalGroupsSequence);
        DcmDataSet parent = new DcmDataSet();
        parent.Set(0x5200, 0x9229, sequence);
        sequence.Add(Item("1.2.3.1"));
        sequence.Add(Item("1.2.3.2"));

        Assert.Equal(2, sequence.Count);
        Assert.Equal("1.2.3.2", sequence[1].InstanceUID);
        // The parent's accumulated changes follow the whole sequence size, including its base of
        // 16.
        Assert.Equal(sequence.OverEstimatedSize, parent.AccumulatedSizeChanges);

        // A deep copy gets its own items; the original keeps its two.
        Assert.Equal(2, ((DcmSequence)sequence.Clone(true)).Count);
        Assert.Equal(2, sequence.Count);

        // An item taken through the indexer is found and removed, with its size.
        ulong before = sequence.OverEstimatedSize;
        IDcmDataSet first = sequence[0];
        Assert.True(sequence.Remove(first));
        Assert.Equal(1, sequence.Count);
        // The sequence shrinks by exactly the removed item's accumulated changes.
        Assert.Equal(before - first.AccumulatedSizeChanges, sequence.OverEstimatedSize);

        DcmDataSet kept = Item("1.2.3.3");
        sequence.Add(kept);
        sequence.Clear();

        Assert.Equal(0, sequence.Count);
        Assert.Equal(16ul, sequence.OverEstimatedSize);
        // Clearing brings both the sequence and its parent back to the 16-byte base.
        Assert.Equal(16ul, parent.AccumulatedSizeChanges);
        // The cleared items are gone from copies, and no longer change the sequence's size.
        Assert.Equal(0, ((DcmSequence)sequence.Clone(true)).Count);
        kept.Set(0x0040, 0x072A, "1.5", VR: "DS");
        // kept was cleared, so its growth no longer reaches the sequence.
        Assert.Equal(16ul, sequence.OverEstimatedSize);
    }

    [Fact]
    public void HugeSequence_PullsItemsFromTheGetter_UpToTheConcatenationLimit()
    {
        // The getter records each isFirst it receives and asks not to store while keep is false.
        // On its third call it reports the concatenation limit, which ends the sequence at three
        // items.
        List<bool> firsts = new List<bool>();
        bool keep = false;
        ItemGetterCallbackType getter = (bool isFirst, out bool dontStore, out bool isConcatLimit) =>
        {
            firsts.Add(isFirst);
            dontStore = !keep;
            isConcatLimit = firsts.Count == 3;
            return Item("1.2.3." + firsts.Count);
        };
        DcmHugeSequence sequence = new DcmHugeSequence(getter, SharedFunctionalGroupsSequence);

        List<string> uids = new List<string>();
        // Plain enumeration pulls all three items, but with keep false none is kept in memory.
        // Count still counts three, and indexing item 0 throws ArgumentException.
        for (IEnumerator<DicomDataset> items = sequence.GetEnumerator(); items.MoveNext();)
            uids.Add(items.Current.GetValue<string>(DicomTag.SOPInstanceUID, 0));

        Assert.Equal(new[] { "1.2.3.1", "1.2.3.2", "1.2.3.3" }, uids);
        // isFirst is true only on the first call.
        Assert.Equal(new[] { true, false, false }, firsts);
        Assert.Equal(3, sequence.Count);
        Assert.Equal(0, sequence.InMemoryCount);
        Assert.Throws<ArgumentException>(() => sequence[0]);

        // Through StoringEnumerator, items the getter keeps are stored, the others only counted; each once.
        foreach (bool storing in new[] { true, false })
        {
            firsts.Clear();
            keep = storing;
            DcmHugeSequence pulled = new DcmHugeSequence(getter, SharedFunctionalGroupsSequence);
            // Count() runs the enumerator to its end, which pulls all three items whether or not
            // they are stored.
            Assert.Equal(3, pulled.StoringEnumerator.Count());
            Assert.Equal(3, pulled.Count);
            Assert.Equal(storing ? 3 : 0, pulled.InMemoryCount);
        }
    }

    [Fact]
    public void HugeSequence_AcceptsNullOnlyAtTheConcatenationLimit()
    {
        bool atLimit = true;
        ItemGetterCallbackType getter = (bool isFirst, out bool dontStore, out bool isConcatLimit) =>
        {
            dontStore = false;
            isConcatLimit = atLimit;
            return null;
        };
        DcmHugeSequence sequence = new DcmHugeSequence(getter, SharedFunctionalGroupsSequence);

        // A null item ends the sequence without error when it comes with the concatenation limit.
        // Enumerating again calls the getter again, and a null without the limit throws
        // InvalidOperationException.
        Assert.Empty(sequence.StoringEnumerator);
        atLimit = false;
        Assert.Throws<InvalidOperationException>(() => sequence.StoringEnumerator.ToList());
    }

    [Fact]
    public void HugeSequence_BuildsPerFrameGroupsFromTheFrameGeometry()
    {
        FrameReference[] frames =
        {
            new FrameReference { XOffsetinSlideCoordinateSystem = 0.1234567890123456789, ZOffsetinSlideCoordinateSystem = 1.5, TopLeftColOfVolFrame = 1, TopLeftRowOfVolFrame = 1 },
            new FrameReference { XOffsetinSlideCoordinateSystem = 2, TopLeftColOfVolFrame = 257, TopLeftRowOfVolFrame = 1, OpticalPathIdentifier = 2 }
        };
        int next = 0;
        DataGetterCallbackType getter = (bool isFirst, out bool dontStore, out bool isConcatLimit) =>
        {
            dontStore = false;
            // The last frame reports the limit, so the getter is never called past the end of the
            // array.
            isConcatLimit = next == frames.Length - 1;
            return frames[next++];
        };

        // 0x52009230 is the Per-Frame Functional Groups Sequence, (5200,9230). PFEnumerator builds
        // one group per FrameReference.
        var groups = new DcmHugeSequence(getter, (Keyword)0x52009230).PFEnumerator.ToList();

        // The long X offset is cut to 16 characters. The second frame's unset Z gives "0", and its
        // default optical path gives an empty string on the first frame. The column position is
        // TopLeftColOfVolFrame.
        Assert.Equal(new[] { "0.12345678901235", "2" }, groups.Select(g => g.XOffsetInSlideCoordinateSystem));
        Assert.Equal(new[] { "1.5", "0" }, groups.Select(g => g.ZOffsetInSlideCoordinateSystem));
        Assert.Equal(new[] { 1, 257 }, groups.Select(g => g.ColumnPositionInTotalImagePixelMatrix));
        Assert.Equal(new[] { "", "2" }, groups.Select(g => g.OpticalPathIdentifier));
    }
}
