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

        /// <summary>
        /// The xliff base name of each mapped enum type.
        /// </summary>
        internal Dictionary<Type, string> Mappings { get; } = new Dictionary<Type, string>();

        /// <summary>
        /// Maps an enum of keys to the files &lt;xliffBaseName&gt;.&lt;culture&gt;.xlf. The resx
        /// path and the two flags are not used.
        /// </summary>
        public XliffLocalizationOptions AddMapping(Type enumType, string resxPath, string xliffBaseName, bool flag1, bool flag2)
        {
            Mappings[enumType] = xliffBaseName;
            return this;
        }
    }
}
