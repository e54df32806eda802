/*
 * Tests DicomHttpTarget against a STOW-RS listener that each test starts on a free loopback port,
 * with a storage folder of its own and the credentials user and secret. Each test builds datasets
 * with fresh UIDs and writes them through a target aimed at that listener. It then checks the
 * result of Write, any thrown StowRSException with its HResult and message, and the static
 * LastException and sent-instance lists. The tests that can leave files snapshot the shared send
 * folder before writing and compare it afterwards. Dispose stops the listener before its storage
 * folder is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using _fenlaVik;
using _fenlaVik.Interfaces;
using _fenlaVik.Wrapper;
using StowRsServer;
using Xunit;

/// <summary>
/// DicomHttpTarget keeps its results in static members, so these tests stay in one class (run one
/// at a time), each with a study of its own.
/// </summary>
public class DicomHttpTargetTests : IDisposable
{
    /// <summary>
    /// Transfer syntax UID handed to every Write call.
    /// </summary>
    private const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
    /// <summary>
    /// Shared folder under the temp path, the same for all tests; tests compare its file list
    /// before and after writing, so files left by other runs do not matter.
    /// </summary>
    private static readonly string s_SendFolder = Path.Combine(Path.GetTempPath(), "QUADEDORConverterDicomSend");
    /// <summary>
    /// A new GUID per test instance keeps each listener's storage apart; Dispose deletes it
    /// recursively.
    /// </summary>
    private readonly string _storage = Path.Combine(Path.GetTempPath(), "stow-" + Guid.NewGuid().ToString("N"));
    private readonly int _port;
    private readonly StowRsListener _server;

    public DicomHttpTargetTests()
    {
        // Binding port 0 makes the system pick a free port; the probe is stopped at once so the
        // listener can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Target("secret") matches these credentials; a wrong password is answered with 401.
        _server = new StowRsListener(_port, _storage, "user", "secret");
        _server.Start();
        // Created here so Directory.GetFiles in the tests finds the folder; it does nothing when
        // the folder already exists.
        Directory.CreateDirectory(s_SendFolder);
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_storage, true);
    }

    /// <summary>
    /// Forms a UID under the 2.25 root from the decimal digits of the GUID's first eight bytes read
    /// as a UInt64, followed by the next four read as a UInt32; if those read 12 and 34 the result
    /// is 2.25.1234. Internal so other test classes can use it.
    /// </summary>
    internal static string NewUid()
    {
        byte[] guid = Guid.NewGuid().ToByteArray();
        return "2.25." + BitConverter.ToUInt64(guid, 0) + BitConverter.ToUInt32(guid, 8);
    }

    private DicomHttpTarget Target(string password)
    {
        // The base URL ends with a slash; the first test expects retrieve URLs of the form base +
        // studies/{study}/series/{series}/instances/{sop}.
        return new DicomHttpTarget("http://127.0.0.1:" + _port + "/dicomweb/", "user", password, 1, false, false, false, null);
    }

    /// <summary>
    /// Sets SOP Class UID (0008,0016), SOP Instance UID (0008,0018), Study Instance UID (0020,000D)
    /// and Series Instance UID (0020,000E), with a fresh series and instance UID on each call. A
    /// null sopClass leaves the SOP Class out, and the refusal test relies on that.
    /// </summary>
    private static IDcmDataSet Instance(string study, string sopClass = "1.2.840.10008.5.1.4.1.1.77.1.6")
    {
        IDcmDataSet ds = WrapperFactory.Instance.NewDcmDataSet();
        if (sopClass != null)
            ds.Set(0x0008, 0x0016, sopClass);
        ds.Set(0x0008, 0x0018, NewUid());
        ds.Set(0x0020, 0x000D, study);
        ds.Set(0x0020, 0x000E, NewUid());
        return ds;
    }

    [Fact]
    public void Write_UploadsInstancesOfOneStudy_AndRecordsTheirRetrieveUrls()
    {
        string study = NewUid();
        IDcmDataSet first = Instance(study), second = Instance(study);
        string[] tempFiles = Directory.GetFiles(s_SendFolder);

        DicomHttpTarget target = Target("secret");
        // Write returns null when the upload succeeds.
        Assert.Null(target.Write(first, 0, ExplicitVRLittleEndian));
        Assert.Null(target.Write(second, 1, ExplicitVRLittleEndian));

        Assert.Null(DicomHttpTarget.LastException);
        // Both sides are sorted, so the order in which instances are recorded does not matter.
        Assert.Equal(new[] { first.InstanceUID, second.InstanceUID }.OrderBy(u => u), target.GetSuccessfullySentSOPInstanceUIDs().OrderBy(u => u));
        string studyUrl = "http://127.0.0.1:" + _port + "/dicomweb/studies/" + study;
        Assert.Equal(new[] { first, second }.Select(ds => studyUrl + "/series/" + ds.Get<string>(0x0020, 0x000E) + "/instances/" + ds.InstanceUID).OrderBy(u => u),
            DicomHttpTarget.SuccessfullySentSOPInstanceURLs.OrderBy(u => u));
        // No file is left behind in the send folder.
        Assert.Equal(tempFiles, Directory.GetFiles(s_SendFolder));
    }

    [Fact]
    public void Write_OfAnInstanceTheServerRefuses_FailsThePartlySentStudy()
    {
        string study = NewUid();
        IDcmDataSet accepted = Instance(study), refused = Instance(study, sopClass: null);
        DicomHttpTarget target = Target("secret");
        // Its result is not checked; this write only has to leave one stored instance in the
        // study.
        target.Write(accepted, 0, ExplicitVRLittleEndian);

        // The refused instance belongs to the same study, so the failure is reported for the
        // partly sent study: HResult 0xB0000130 with the study UID as its message.
        StowRSException e = Assert.Throws<StowRSException>(() => target.Write(refused, 1, ExplicitVRLittleEndian));

        Assert.Equal(unchecked((int)0xB0000130), e.HResult);
        Assert.Equal(study, e.Message);
        // nothing of the request was stored: 409 Conflict, through the HTTP status path
        Assert.Equal(unchecked((int)0xB000012E), DicomHttpTarget.LastException.HResult);
        Assert.StartsWith("409", DicomHttpTarget.LastException.Message);
        // The instance accepted before the refusal stays recorded as sent.
        Assert.Equal(new[] { accepted.InstanceUID }, target.GetSuccessfullySentSOPInstanceUIDs());
    }

    [Fact]
    public void Write_WithAWrongPassword_ThrowsTheHttpStatus()
    {
        string[] tempFiles = Directory.GetFiles(s_SendFolder);

        // A wrong password fails the first upload; the HTTP status path gives HResult 0xB000012E
        // with the status code at the start of the message.
        StowRSException e = Assert.Throws<StowRSException>(() => Target("wrong").Write(Instance(NewUid()), 0, ExplicitVRLittleEndian));

        Assert.Equal(unchecked((int)0xB000012E), e.HResult);
        Assert.StartsWith("401", e.Message);
        // The thrown exception is the same object that LastException holds.
        Assert.Same(e, DicomHttpTarget.LastException);
        Assert.Empty(DicomHttpTarget.SuccessfullySentSOPInstanceUIDs);
        Assert.Equal(tempFiles, Directory.GetFiles(s_SendFolder));
    }

    [Fact]
    public void Write_OfAnInstanceThatCannotBeWritten_ThrowsTheWriteError()
    {
        string[] tempFiles = Directory.GetFiles(s_SendFolder);
        IDcmDataSet unwritable = Instance(NewUid());
        // Rows (0028,0010) is given the VR US but the text many, which is no number, so Write
        // throws FormatException rather than a StowRSException.
        unwritable.Set(0x0028, 0x0010, "many", VR: "US");
        Assert.Throws<FormatException>(() => Target("secret").Write(unwritable, 0, ExplicitVRLittleEndian));
        // The failed write may leave files in the shared send folder; only those missing from the
        // earlier snapshot are deleted.
        foreach (string partial in Directory.GetFiles(s_SendFolder).Except(tempFiles))
            File.Delete(partial);
    }

    [Fact]
    public void GetValuesFromXmlResponse_ReadsTheValuesOfOneSequence()
    {
        // A Native DICOM Model response with two items in ReferencedSOPSequence and one in
        // FailedSOPSequence; each Item holds one ReferencedSOPInstanceUID value.
        string xml = "<NativeDicomModel xmlns=\"http://dicom.nema.org/PS3.19/models/NativeDICOM\">"
            + "<DicomAttribute tag=\"00081199\" vr=\"SQ\" keyword=\"ReferencedSOPSequence\">"
            + Item("1.2.3.1") + Item("1.2.3.2") + "</DicomAttribute>"
            + "<DicomAttribute tag=\"00081198\" vr=\"SQ\" keyword=\"FailedSOPSequence\">" + Item("1.2.3.3") + "</DicomAttribute></NativeDicomModel>";

        Assert.Equal(new[] { "1.2.3.1", "1.2.3.2" }, DicomHttpTarget.GetValuesFromXmlResponse(xml, "ReferencedSOPSequence", "ReferencedSOPInstanceUID"));
        Assert.Equal(new[] { "1.2.3.3" }, DicomHttpTarget.GetValuesFromXmlResponse(xml, "FailedSOPSequence", "ReferencedSOPInstanceUID"));
        // A sequence that is absent from the response gives an empty result.
        Assert.Empty(DicomHttpTarget.GetValuesFromXmlResponse(xml, "OtherFailuresSequence", "ReferencedSOPInstanceUID"));
        // An unclosed root element also gives an empty result rather than an exception.
        Assert.Empty(DicomHttpTarget.GetValuesFromXmlResponse("<NativeDicomModel>", "ReferencedSOPSequence", "ReferencedSOPInstanceUID"));
    }

    private static string Item(string uid)
    {
        // Every item carries number 1, and the two-item sequence above still yields both values.
        return "<Item number=\"1\"><DicomAttribute tag=\"00081155\" vr=\"UI\" keyword=\"ReferencedSOPInstanceUID\"><Value number=\"1\">" + uid + "</Value></DicomAttribute></Item>";
    }
}
