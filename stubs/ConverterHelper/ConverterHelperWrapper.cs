// Stand-in for the native licence helper (ConverterHelper, reached through COM). It always
// refuses: it hands out no licence handler, reports nothing as activated or licensed and unlocks
// no feature. There is no key and no way around it; the licence checks of the program stay in force.
#nullable disable
using System;

namespace Converter.Common
{
    public static class ConverterHelperWrapper
    {
        public static void CreateLicenseHandler(out object licHandler) => licHandler = null;

        public static object CheckActivationAndReactivate(IntPtr hWnd, bool allowReactivation) => null;

        public static void LockLicenseDicomToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicenseISyntaxToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicenseSVSToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicenseNDPToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicenseOmeTiffToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicenseRocheTiffToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicensePlainTiffToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicensePlainImageToMRXS(object licHandler, out object feature) => feature = null;
        public static void LockLicenseMRXSToDicom(object licHandler, out object feature) => feature = null;
        public static void LockLicenseMRXSToSVS(object licHandler, out object feature) => feature = null;
        public static void LockLicenseMRXSToRocheTiff(object licHandler, out object feature) => feature = null;
        public static void LockLicenseMRXSToTiledTiff(object licHandler, out object feature) => feature = null;
        public static void LockLicenseMRXSToOmeTiff(object licHandler, out object feature) => feature = null;
        public static void LockLicenseConvertFromCaseManager(object licHandler, out object feature) => feature = null;
        public static void LockLicenseConvertToCaseManager(object licHandler, out object feature) => feature = null;
        public static void LockLicenseConvertToLocalMrxs(object licHandler, out object feature) => feature = null;

        public static bool IsActivated(object licHandler, out bool nextCheckDateExists, out DateTime nextCheckDate, out bool expired, out bool comingSoon)
        {
            nextCheckDateExists = false;
            nextCheckDate = DateTime.MinValue;
            expired = false;
            comingSoon = false;
            return false;
        }

        public static void GetRequirements(object licHandler, out bool activationRequired, out bool licenseRequired)
        {
            activationRequired = true;
            licenseRequired = true;
        }

        public static bool HasLicense(object licHandler) => false;

        public static void ReactivateNow(object licHandler)
        {
        }
    }
}
