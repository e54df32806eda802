/*
 * Tests the XLIFF string localizer built through dependency injection, with the SHAREDRESOURCES
 * keys mapped to XLIFF 1.2 files written into a temp folder per test: a de file and a de-AT file
 * with one unit. The tests set the thread's UI culture before each lookup. They check
 * parent-culture fallback, argument formatting, missing targets and cultures, the needs-review
 * option and the change notice of XamlTranslationObject. Dispose restores the UI culture saved
 * when the test instance was created and deletes the folder.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using _calvoNor.Localization.Xliff;
using _calvoNor.Localization.Xliff.Xaml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using SlideConverterManaged.XliffEnums;
using Xunit;

public class XliffLocalizationTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "xlf-" + Guid.NewGuid().ToString("N"));
    private readonly CultureInfo _savedCulture = Thread.CurrentThread.CurrentUICulture;

    public XliffLocalizationTests()
    {
        Directory.CreateDirectory(_folder);
        // Three cases in the de file: a translated target, a target marked
        // needs-review-translation and a unit with no target at all.
        WriteXlf("SlideConverterShared.de.xlf",
            Unit("E_CNV_ERROR_CANNOT_OPEN_SLIDE", "Cannot open {0}", "<target state=\"translated\">Kann {0} nicht öffnen</target>") +
            Unit("E_CNV_ERROR_CONNECTION_REFUSED", "Connection refused", "<target state=\"needs-review-translation\">Verbindung verweigert</target>") +
            Unit("E_CNV_ERROR_CONNECTION_ATTEMPT_TIMED_OUT", "Timed out", ""));
        // de-AT holds only this key, so its other lookups fall back to the de file.
        WriteXlf("SlideConverterShared.de-AT.xlf", Unit("E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT", "Unknown format", "<target>Unbekanntes Format</target>"));
    }

    public void Dispose()
    {
        Thread.CurrentThread.CurrentUICulture = _savedCulture;
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The target is passed as raw XML so a unit can omit it or set its state.
    /// </summary>
    private static string Unit(string id, string source, string target)
    {
        return $"<trans-unit id=\"{id}\"><source>{source}</source>{target}</trans-unit>";
    }

    private void WriteXlf(string name, string units)
    {
        // The file names begin with SlideConverterShared, the name AddMapping is given below,
        // followed by the culture.
        File.WriteAllText(Path.Combine(_folder, name),
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><xliff version=\"1.2\" xmlns=\"urn:oasis:names:tc:xliff:document:1.2\">" +
            "<file original=\"SHAREDRESOURCES.RESX\" source-language=\"en-US\" target-language=\"de\"><body><group>" + units + "</group></body></file></xliff>");
    }

    /// <summary>
    /// A fresh service provider per call, so two localizers in one test can use different options.
    /// </summary>
    private IStringLocalizer<SHAREDRESOURCES> CreateLocalizer(string relPath, bool useSourceIfNeedsReview = true)
    {
        var services = new ServiceCollection();
        services.AddXliffStringLocalization(false, options =>
        {
            options.UseSourceIfNeedsReviewTranslation = useSourceIfNeedsReview;
            options.XliffResourcesRelPath = relPath;
            options.AddMapping(typeof(SHAREDRESOURCES), "SLIDECONVERTERSHAREDLANGUAGEFILES/SHAREDRESOURCES.RESX", "SlideConverterShared", false, false);
        });
        return services.BuildServiceProvider().GetRequiredService<IStringLocalizer<SHAREDRESOURCES>>();
    }

    [Fact]
    public void LooksUpTheCurrentCultureThenItsParentsAndFormatsArguments()
    {
        var localizer = CreateLocalizer(_folder);
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");

        Assert.Equal("Unbekanntes Format", localizer.GetString(SHAREDRESOURCES.E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT).Value);
        // Found in de, the parent of de-AT, with a.mrxs put in place of {0}.
        Assert.Equal("Kann a.mrxs nicht öffnen", localizer.GetString(SHAREDRESOURCES.E_CNV_ERROR_CANNOT_OPEN_SLIDE, "a.mrxs").Value);
        // no target: the source text
        Assert.Equal("Timed out", localizer.GetString(SHAREDRESOURCES.E_CNV_ERROR_CONNECTION_ATTEMPT_TIMED_OUT).Value);

        // the culture is taken at each lookup
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
        LocalizedString missing = localizer.GetString(SHAREDRESOURCES.E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT);
        // fr-FR has no file, so the lookup reports ResourceNotFound and gives the key name as its
        // value.
        Assert.True(missing.ResourceNotFound);
        Assert.Equal("E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT", missing.Value);
    }

    [Fact]
    public void NeedsReviewTranslationGivesTheSourceOnlyWithTheOption()
    {
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
        // With the default option true a needs-review target is passed over for the source text;
        // with false the target is used.
        Assert.Equal("Connection refused", CreateLocalizer(_folder).GetString(SHAREDRESOURCES.E_CNV_ERROR_CONNECTION_REFUSED).Value);
        Assert.Equal("Verbindung verweigert", CreateLocalizer(_folder, false).GetString(SHAREDRESOURCES.E_CNV_ERROR_CONNECTION_REFUSED).Value);
    }

    [Fact]
    public void TranslationObjectReRaisesTranslationOnACultureChange()
    {
        PropertyChangedEventHandler? cultureChanged = null;
        // The first argument receives the object's handler; capturing it in cultureChanged lets
        // the test raise the culture change itself.
        var translation = new XamlTranslationObject<SHAREDRESOURCES>(h => cultureChanged += h, CreateLocalizer(_folder), SHAREDRESOURCES.E_CNV_ERROR_CANNOT_OPEN_SLIDE, "x.svs");
        string? raised = null;
        object? sender = null;
        translation.PropertyChanged += (s, e) => { sender = s; raised = e.PropertyName; };

        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        // No en-US file exists, so the key name is shown.
        Assert.Equal("E_CNV_ERROR_CANNOT_OPEN_SLIDE", translation.Translation);
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
        // Calls the captured handler as a culture change notice.
        cultureChanged!(new object(), new PropertyChangedEventArgs("AppCultureOverride"));

        // The object re-raises PropertyChanged for Translation with itself as sender, and now
        // gives the de text formatted with x.svs.
        Assert.Equal("Translation", raised);
        Assert.Same(translation, sender);
        Assert.Equal("Kann x.svs nicht öffnen", translation.Translation);
    }
}
