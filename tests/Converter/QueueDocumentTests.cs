/*
 * Tests the round trip of QueueDocument.Instance.Save and Load through a Queue.xml in a fresh
 * temporary folder that Save has to create itself. The queue is a shared singleton, so the
 * constructor points its FilePath at the test file and Dispose puts the previous path back. The
 * tests check that passwords never reach the file in plain text, that a missing or broken file
 * loads as an empty list, and that a password which cannot be unprotected is emptied while the
 * rest of its command still loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Converter;
using SlideConverterManagedInterface;
using Xunit;

/// <summary>
/// Save protects passwords, so these tests share the collection with StringProtectionTests and
/// never run at the same time as them.
/// </summary>
[Collection("StringProtection")]
public class QueueDocumentTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), "queue-" + Guid.NewGuid().ToString("N"), "Queue.xml");
    private readonly string _savedPath = QueueDocument.Instance.FilePath;

    public QueueDocumentTests()
    {
        QueueDocument.Instance.FilePath = _file;
    }

    public void Dispose()
    {
        QueueDocument.Instance.FilePath = _savedPath;
        // The folder exists only if the test saved a queue or created the folder itself.
        if (Directory.Exists(Path.GetDirectoryName(_file)))
        {
            Directory.Delete(Path.GetDirectoryName(_file), true);
        }
    }

    /// <summary>
    /// Every password field gets a distinct value, so an assertion can tell which one leaked or was
    /// dropped.
    /// </summary>
    private static Command NewCommand(int id)
    {
        return new Command
        {
            ID = id,
            Status = ConvertStatus.Queued,
            InputFormat = SlideFormat.SF_HL7,
            OutputFormat = SlideFormat.SF_DICOM,
            OutputType = FileType.FT_DICOM_SERVER_STOWRS,
            InputSlide = new SlideData { name = "slide " + id, path = @"C:\slides\slide.mrxs", password = "input-pw", caller = CallerApp.Manual },
            OutputConnection = new ServerConnection { server = "server", username = "user", password = "output-pw", utilization = 1 },
            swDicomStowRsPassword = "stow-pw",
            swHamaGamma = 1.5,
            convertlog = new List<string> { "first", "second" }
        };
    }

    [Fact]
    public void SavedQueueLoadsBackWithoutPlainPasswordsOnDisk()
    {
        Assert.True(QueueDocument.Instance.Save(new[] { NewCommand(1), NewCommand(2) }));

        string text = File.ReadAllText(_file);
        // The two passwords are checked as text in the file; the output connection's password is
        // checked only after loading.
        Assert.DoesNotContain("input-pw", text);
        Assert.DoesNotContain("stow-pw", text);

        List<Command> loaded = QueueDocument.Instance.Load();
        Assert.Equal(2, loaded.Count);
        Command c = loaded[1];
        Assert.Equal(2, c.ID);
        Assert.Equal(SlideFormat.SF_DICOM, c.OutputFormat);
        Assert.Equal(FileType.FT_DICOM_SERVER_STOWRS, c.OutputType);
        Assert.Equal("slide 2", c.InputSlide.name);
        Assert.Equal("input-pw", c.InputSlide.password);
        Assert.Equal("output-pw", c.OutputConnection.password);
        Assert.Equal(1, c.OutputConnection.utilization);
        Assert.Equal("stow-pw", c.swDicomStowRsPassword);
        Assert.Equal(1.5, c.swHamaGamma);
        Assert.Equal(new[] { "first", "second" }, c.convertlog);
    }

    [Fact]
    public void MissingOrDamagedQueueLoadsEmpty()
    {
        // Nothing has been saved yet, so neither the file nor its folder exists.
        Assert.Empty(QueueDocument.Instance.Load());

        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        // The element is left unclosed, so the XML cannot be parsed, and Load still returns an
        // empty list rather than throwing.
        File.WriteAllText(_file, "<Queue><Command>");
        Assert.Empty(QueueDocument.Instance.Load());
    }

    [Fact]
    public void PasswordThatCannotBeUnprotectedIsDroppedAndTheRestLoads()
    {
        QueueDocument.Instance.Save(new[] { NewCommand(7) });
        XDocument doc = XDocument.Load(_file);
        // This rewrites only elements named password. swDicomStowRsPassword loads unchanged
        // afterwards, so it is stored under another element name.
        foreach (XElement password in doc.Descendants("password"))
        {
            // protected by someone else
            password.Value = Convert.ToBase64String(new byte[] { 9, 9, 9, 9, 9, 9, 9, 9 });
        }
        doc.Save(_file);

        Command c = Assert.Single(QueueDocument.Instance.Load());
        // Each password that fails to unprotect becomes empty, and the command keeps its other
        // fields.
        Assert.Equal(string.Empty, c.InputSlide.password);
        Assert.Equal(string.Empty, c.OutputConnection.password);
        Assert.Equal("stow-pw", c.swDicomStowRsPassword);
        Assert.Equal("slide 7", c.InputSlide.name);
    }
}
