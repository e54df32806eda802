/*
 * Tests DcmPrivateBlock, which writes a private creator and its elements into a DcmDataSet group
 * and finds them again by creator name. It also checks the errors for a forced slot that is taken
 * and for a creator that is missing.
 */
using System;
using _fenlaVik.VRs;
using FellowOakDicomAPIWrapper;
using Xunit;

public class DcmPrivateBlockTests
{
    [Fact]
    public void MergeTo_TakesTheLowestFreeBlock_AndTheLookupReadsItBack()
    {
        DcmDataSet target = new DcmDataSet();
        target.Set(0x0009, 0x0010, "OTHER 1.0");
        // Creators already hold 0x10 and 0x12, so 0x11 is the lowest free slot.
        target.Set(0x0009, 0x0012, "THIRD 1.0");
        DcmPrivateBlock block = new DcmPrivateBlock("ACME 1.0", 0x0009);
        block.Set(0x01, 0.1234567890123456789, VRs.DS);
        block.Set<string>(0x02, "label", VRs.LO);

        block.MergeTo(target);

        Assert.Equal("ACME 1.0", target.Get<string>(0x0009, 0x0011));
        // A creator at 0x11 puts its elements at 0x1100 plus the offset. The DS value is cut to 16
        // characters, the DS limit, so it ends in ...235.
        Assert.Equal("0.12345678901235", target.Get<string>(0x0009, 0x1101));
        Assert.Equal("label", target.Get<string>(0x0009, 0x1102));
        DcmPrivateBlock found = new DcmPrivateBlock("ACME 1.0", 0x0009, target);
        Assert.Equal(0.12345678901235, found.Get<double>(0x01));
        Assert.Equal(new[] { "label" }, found.GetValues<string>(0x02));
        Assert.True(found.Exists(0x02));
        Assert.False(found.Exists(0x03));
    }

    [Fact]
    public void ForcedBlockInUse_AndMissingCreator_AreRejected()
    {
        DcmDataSet target = new DcmDataSet();
        target.Set(0x0009, 0x0010, "OTHER 1.0");

        // Forcing slot 0x10, which another creator holds, throws. So does looking up a creator
        // that is absent, unless IsMandatory is false; reading from that block then throws
        // InvalidOperationException.
        Assert.Throws<ArgumentException>(() => new DcmPrivateBlock("ACME 1.0", 0x0009, 0x10).MergeTo(target));
        Assert.Throws<ArgumentException>(() => new DcmPrivateBlock("ACME 1.0", 0x0009, target));
        DcmPrivateBlock optional = new DcmPrivateBlock("ACME 1.0", 0x0009, target, IsMandatory: false);
        Assert.False(optional.IsCreatorFound);
        Assert.Throws<InvalidOperationException>(() => optional.Get<string>(0x01));
    }
}
