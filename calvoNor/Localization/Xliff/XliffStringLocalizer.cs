/*
 * Resolves localized strings from XLIFF files. The factory maps an enum type to a base name
 * through the options' Mappings and caches one localizer per base name. Each localizer walks the
 * current UI culture and its parents, loading and caching one key-to-text dictionary per culture
 * name on first use. Because lookups read CultureInfo.CurrentUICulture at call time, one localizer
 * instance serves callers on any culture.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Localization;

namespace _calvoNor.Localization.Xliff
{
    /// <summary>
    /// Hands out one localizer per mapped enum type; an unmapped type gets one that finds nothing.
    /// </summary>
    public sealed class XliffStringLocalizerFactory : IStringLocalizerFactory
    {
        private readonly XliffLocalizationOptions _options;
        /// <summary>
        /// Keyed by base name, so types that share a base name share one instance, and every
        /// unmapped type shares the one built for the empty name.
        /// </summary>
        private readonly ConcurrentDictionary<string, XliffStringLocalizer> _localizers = new ConcurrentDictionary<string, XliffStringLocalizer>();

        public XliffStringLocalizerFactory(XliffLocalizationOptions options)
        {
            _options = options;
        }

        public IStringLocalizer Create(Type resourceSource)
        {
            _options.Mappings.TryGetValue(resourceSource, out string? xliffBaseName);
            return Create(xliffBaseName ?? string.Empty);
        }

        public IStringLocalizer Create(string baseName, string location)
        {
            return Create(baseName);
        }

        private XliffStringLocalizer Create(string xliffBaseName)
        {
            // The folder and the needs-review flag are read only when a base name is first seen,
            // so options changed afterwards do not reach a localizer already cached.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _options.XliffResourcesRelPath ?? string.Empty);
            return _localizers.GetOrAdd(xliffBaseName, name => new XliffStringLocalizer(folder, name, _options.UseSourceIfNeedsReviewTranslation));
        }
    }

    /// <summary>
    /// Looks keys up in &lt;folder&gt;/&lt;base name&gt;.&lt;culture&gt;.xlf (XLIFF 1.2, the
    /// trans-unit id is the key) for the current UI culture, then its parents. A missing folder or
    /// file is no error; a key found nowhere comes back as itself.
    /// </summary>
    public sealed class XliffStringLocalizer : IStringLocalizer
    {
        private readonly string _folder;
        private readonly string _baseName;
        private readonly bool _useSourceIfNeedsReview;
        /// <summary>
        /// One dictionary per culture name, filled by Load on first request and never reloaded, so
        /// edits to an .xlf file after its first read are not seen.
        /// </summary>
        private readonly ConcurrentDictionary<string, Dictionary<string, string>> _cultures = new ConcurrentDictionary<string, Dictionary<string, string>>();

        public XliffStringLocalizer(string folder, string baseName, bool useSourceIfNeedsReview)
        {
            _folder = folder;
            _baseName = baseName;
            _useSourceIfNeedsReview = useSourceIfNeedsReview;
        }

        public LocalizedString this[string name]
        {
            get
            {
                string? value = Find(name);
                // A key found nowhere gives its own name as value, with ResourceNotFound set to
                // true.
                return new LocalizedString(name, value ?? name, value == null);
            }
        }

        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                string? value = Find(name);
                // The arguments are applied to the fallback name as well, and string.Format throws
                // FormatException when the text holds a placeholder index beyond the arguments
                // given.
                return new LocalizedString(name, string.Format(CultureInfo.CurrentCulture, value ?? name, arguments), value == null);
            }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            var seen = new HashSet<string>();
            // Take(1) keeps only the current culture. With parents included, the more specific
            // culture comes first, so it wins a duplicate key because seen already holds it.
            foreach (CultureInfo culture in CultureChain(CultureInfo.CurrentUICulture).Take(includeParentCultures ? int.MaxValue : 1))
            {
                foreach (KeyValuePair<string, string> entry in Load(culture.Name))
                {
                    if (seen.Add(entry.Key))
                    {
                        yield return new LocalizedString(entry.Key, entry.Value, false);
                    }
                }
            }
        }

        private string? Find(string name)
        {
            // For example, with culture de-AT the files are searched for de-AT, then de; the
            // invariant culture is never searched.
            foreach (CultureInfo culture in CultureChain(CultureInfo.CurrentUICulture))
            {
                if (Load(culture.Name).TryGetValue(name, out string? value))
                {
                    return value;
                }
            }
            return null;
        }

        private static IEnumerable<CultureInfo> CultureChain(CultureInfo culture)
        {
            // The invariant culture has an empty Name, which ends the chain; if the current
            // culture is itself invariant, the chain is empty and every lookup misses.
            for (; !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
            {
                yield return culture;
            }
        }

        private Dictionary<string, string> Load(string cultureName)
        {
            return _cultures.GetOrAdd(cultureName, name =>
            {
                var texts = new Dictionary<string, string>();
                string file = Path.Combine(_folder, _baseName + "." + name + ".xlf");
                // The empty base name of unmapped types returns an empty dictionary without
                // touching the file system.
                if (_baseName.Length == 0 || !File.Exists(file))
                {
                    return texts;
                }
                // Matching on LocalName ignores the XLIFF namespace. If XDocument.Load throws,
                // GetOrAdd stores nothing, so the next lookup tries the file again.
                foreach (XElement unit in XDocument.Load(file).Descendants().Where(e => e.Name.LocalName == "trans-unit"))
                {
                    string? id = (string?)unit.Attribute("id");
                    XElement? source = unit.Elements().FirstOrDefault(e => e.Name.LocalName == "source");
                    XElement? target = unit.Elements().FirstOrDefault(e => e.Name.LocalName == "target");
                    bool needsReview = (string?)target?.Attribute("state") == "needs-review-translation";
                    // The source text stands in when the target is missing or empty, or when the
                    // option is on and the target's state is needs-review-translation.
                    string? text = target == null || target.Value.Length == 0 || (_useSourceIfNeedsReview && needsReview) ? source?.Value : target.Value;
                    if (id != null && text != null)
                    {
                        // A repeated id overwrites the earlier one, so the last trans-unit with
                        // that id wins.
                        texts[id] = text;
                    }
                }
                return texts;
            });
        }
    }
}
