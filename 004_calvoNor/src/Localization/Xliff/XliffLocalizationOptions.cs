using System;
using System.Collections.Generic;

namespace _calvoNor.Localization.Xliff
{
    /// <summary>
    /// Settings of the XLIFF localization: where the .xlf files are and which enum type reads
    /// which file set.
    /// </summary>
    public sealed class XliffLocalizationOptions
    {
        /// <summary>
        /// A target marked "needs-review-translation" gives its source text instead.
        /// </summary>
        public bool UseSourceIfNeedsReviewTranslation { get; set; }

        /// <summary>
        /// The folder of the .xlf files, relative to the application base directory.
        /// </summary>
        public string XliffResourcesRelPath { get; set; } = "MultilingualResources";

        internal Dictionary<Type, XliffMapping> Mappings { get; } = new Dictionary<Type, XliffMapping>();

        /// <summary>
        /// Maps an enum of keys to the files &lt;xliffBaseName&gt;.&lt;culture&gt;.xlf. The resx
        /// path and the two flags are kept as given; nothing reads them yet.
        /// </summary>
        public XliffLocalizationOptions AddMapping(Type enumType, string resxPath, string xliffBaseName, bool flag1, bool flag2)
        {
            Mappings[enumType] = new XliffMapping(resxPath, xliffBaseName, flag1, flag2);
            return this;
        }
    }

    internal sealed class XliffMapping
    {
        public XliffMapping(string resxPath, string xliffBaseName, bool flag1, bool flag2)
        {
            ResxPath = resxPath;
            XliffBaseName = xliffBaseName;
            Flag1 = flag1;
            Flag2 = flag2;
        }

        public string ResxPath { get; }
        public string XliffBaseName { get; }
        public bool Flag1 { get; }
        public bool Flag2 { get; }
    }
}
