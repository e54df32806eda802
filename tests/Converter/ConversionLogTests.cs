/*
 * Tests ConversionLog.Instance's upkeep of a log folder. UpdateLogFolder deletes
 * slidemaster_log_yyyyMMdd.xml files older than the given number of days and returns false for a
 * missing folder or a zero age. ReNameLogFiles renames converter_log_ files to the
 * slidemaster_log_ prefix. xUnit builds a new instance for each test, so each one works in its own
 * temporary folder, created in the constructor and deleted with its contents in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Converter;
using Xunit;

public class ConversionLogTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));

    public ConversionLogTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    private void Touch(string name)
    {
        File.WriteAllText(Path.Combine(_folder, name), "<SlideMaster />");
    }

    private string[] Files()
    {
        return Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void OldDailyLogsAreDeletedOthersKept()
    {
        string old = "slidemaster_log_" + DateTime.Now.AddDays(-30).ToString("yyyyMMdd") + ".xml";
        string recent = "slidemaster_log_" + DateTime.Now.AddDays(-2).ToString("yyyyMMdd") + ".xml";
        // The names with 31 February and with month 13 are not real dates, and other_ has another
        // prefix. All three must survive although their dates look old.
        foreach (string name in new[] { old, recent, "slidemaster_log_20230231.xml", "slidemaster_log_20231301.xml", "other_20000101.xml" })
        {
            Touch(name);
        }

        // With a 10-day limit the 30-day-old log goes and the 2-day-old one stays.
        Assert.True(ConversionLog.Instance.UpdateLogFolder(_folder, 10));

        Assert.Equal(new[] { "other_20000101.xml", "slidemaster_log_20230231.xml", "slidemaster_log_20231301.xml", recent }.OrderBy(n => n), Files());
    }

    [Fact]
    public void NothingIsDeletedForAMissingFolderOrNoMaximumAge()
    {
        Touch("slidemaster_log_20000101.xml");

        Assert.False(ConversionLog.Instance.UpdateLogFolder(Path.Combine(_folder, "missing"), 10));
        // A maximum age of 0 also returns false, so the year-2000 log survives both calls.
        Assert.False(ConversionLog.Instance.UpdateLogFolder(_folder, 0));
        Assert.Single(Files());
    }

    [Fact]
    public void LogsOfTheFormerNameAreRenamed()
    {
        Touch("converter_log_20240101.xml");
        Touch("unrelated.xml");

        // The second call fails on the missing folder, and unrelated.xml keeps its name because it
        // lacks the old prefix.
        Assert.True(ConversionLog.Instance.ReNameLogFiles(_folder));
        Assert.False(ConversionLog.Instance.ReNameLogFiles(Path.Combine(_folder, "missing")));

        Assert.Equal(new[] { "slidemaster_log_20240101.xml", "unrelated.xml" }, Files());
    }
}
