/*
 * Holds build and version details as compile-time string constants, most with a matching integer
 * twin, plus two values computed once when the type is first used.
 */
using System;
using System.Globalization;

namespace _calvoNor
{
    internal sealed class VersionInformation
    {
        /// <summary>
        /// Ends with the modulo revision, while ProductVersionInfo ends with the full revision.
        /// </summary>
        public const string FileVersionInfo = "1.0.0.40779";
        /// <summary>
        /// Packs the version parts into one comparable number: major in units, minor in hundredths,
        /// sprint in ten-thousandths and full revision in units of 1e-10. Here that gives 1 + 0 + 0
        /// + 237387e-10, about 1.0000237387. The parts keep their order only while minor and sprint
        /// stay below 100 and the revision stays below 1000000. Service pack and build index are
        /// not included. A string constant that int.Parse rejects would make type initialization
        /// throw.
        /// </summary>
        public static readonly double ProductVersionDouble = int.Parse(_MajorVersion) * 1.0 + int.Parse(_MinorVersion) * 0.01 + int.Parse(_SprintVersion) * 0.0001 + int.Parse(_RevisionFull) * 0.0000000001;
        public const string ProductVersionInfo = "1.0.0.237387";
        public const string Company = "CALVONOR Ltd.";
        public const string Copyright = "Copyright © 2001-2025 CALVONOR Ltd. All rights reserved.";
        public const string _MajorVersion = "1";
        public const int _MajorVersionInt = 1;
        public const string _MinorVersion = "0";
        public const int _MinorVersionInt = 0;
        public const string _SprintVersion = "0";
        public const int _SprintVersionInt = 0;
        public const string _ServicePackVersion = "0";
        public const int _ServicePackVersionInt = 0;
        public const string _CompileDateYear = "2025";
        public static readonly DateTime _CompileDateTime = DateTime.ParseExact("2025-04-24T05:23:02.8575345Z", "o", CultureInfo.InvariantCulture);
        public const string _ModuleName = "calvoNor.Localization.Xliff";
        public const string _ApplicationName = "calvoNor.Localization.Xliff";
        public const string _OEMShortName = "CALVONOR";
        public const string _OEMLongName = "CALVONOR Ltd.";
        public const string _CopyrightCompanyShortName = "CALVONOR";
        public const string _CopyrightCompanyLongName = "CALVONOR Ltd.";
        public const string _UserVersion = "1.0.0";
        public const string _StabilityFlag = "Sprint build";
        public const bool _StabilityIsRTM = false;
        public const string _BuildIndex = "0";
        public const int _BuildIndexInt = 0;
        public const string _RevisionFull = "237387";
        public const int _RevisionFullInt = 237387;
        public const string _RevisionMod = "40779";
        public const int _RevisionModInt = 40779;
        public const string _Branch = "^/modules/vendor_nugets/CaseManager/calvoNor.Localization.Xliff/trunk/src";
        public const string _CompileRoot = @"D:\Build\workspace\CaseManager\calvoNor.Localization.Xliff";
    }
}
