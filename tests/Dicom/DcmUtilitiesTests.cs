/*
 * Checks how Utilities reads a STOW-RS response in DICOM JSON. Uploaded UIDs come from the items
 * of 00081199, failed UIDs from 00081198, and retrieve URLs only from referenced items that carry
 * 00081190. Truncated JSON or a missing or empty sequence gives null rather than an empty list.
 */
using _fenlaVik.Wrapper;
using Xunit;

public class DcmUtilitiesTests
{
    private const string StoreResponse = @"{
        ""00081190"": { ""vr"": ""UR"", ""Value"": [ ""http://pacs/studies/1.2.3"" ] },
        ""00081199"": { ""vr"": ""SQ"", ""Value"": [
            { ""00081150"": { ""vr"": ""UI"", ""Value"": [ ""1.2.840.10008.5.1.4.1.1.77.1.6"" ] },
              ""00081155"": { ""vr"": ""UI"", ""Value"": [ ""1.2.3.1"" ] },
              ""00081190"": { ""vr"": ""UR"", ""Value"": [ ""http://pacs/studies/1.2.3/series/4/instances/1.2.3.1"" ] } },
            { ""00081155"": { ""vr"": ""UI"", ""Value"": [ ""1.2.3.2"" ] },
              ""00081196"": { ""vr"": ""US"", ""Value"": [ 45063 ] } } ] },
        ""00081198"": { ""vr"": ""SQ"", ""Value"": [
            { ""00081150"": { ""vr"": ""UI"" },
              ""0008115a"": { ""vr"": ""UI"", ""Value"": [ null ] },
              ""00081155"": { ""vr"": ""UI"", ""Value"": [ ""1.2.3.3"" ] },
              ""00081197"": { ""vr"": ""US"", ""Value"": [ 49152 ] } } ] }
    }";

    [Fact]
    public void StoreResponse_GivesStoredFailedUidsAndRetrieveUrls()
    {
        var utilities = WrapperFactory.Instance.Utilities;

        // The second referenced item has a warning reason (45063, 0xB007) and no class or URL, yet
        // it counts as uploaded.
        Assert.Equal(new[] { "1.2.3.1", "1.2.3.2" }, utilities.GetSuccessfullyUploadedInstanceUIDListFromJson(StoreResponse));
        // The failed item's class has no Value and 0008115a holds a null value, and neither stops
        // its instance UID being read.
        Assert.Equal(new[] { "1.2.3.3" }, utilities.GetFailUploadedInstanceUIDListFromJson(StoreResponse));
        // The top-level 00081190 is not returned; only the first referenced item has its own URL.
        Assert.Equal(new[] { "http://pacs/studies/1.2.3/series/4/instances/1.2.3.1" }, utilities.GetRetrieveURLListFromJson(StoreResponse));
    }

    [Theory]
    [InlineData(@"{ ""00081199"": { ""vr"": ""SQ"", ""Value"": [ ")]
    [InlineData(@"{ ""00081199"": { ""vr"": ""SQ"", ""Value"": [ ] } }")]
    [InlineData(@"{ }")]
    public void MalformedOrEmptyResponse_GivesNull(string json)
    {
        var utilities = WrapperFactory.Instance.Utilities;

        // All three methods give null for each case: a truncated document, an empty sequence and
        // no sequence at all.
        Assert.Null(utilities.GetSuccessfullyUploadedInstanceUIDListFromJson(json));
        Assert.Null(utilities.GetFailUploadedInstanceUIDListFromJson(json));
        Assert.Null(utilities.GetRetrieveURLListFromJson(json));
    }
}
