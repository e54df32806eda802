namespace Converter.XliffEnums
{
    using Microsoft.Extensions.Localization;

    /// <summary>
    /// The lookup key is the member's name, so renaming a member changes which text of
    /// MultilingualResources/Converter.&lt;culture&gt;.xlf is found.
    /// </summary>
    public static class XliffStringLocalizerEnumExtension
    {
        public static LocalizedString GetString(this IStringLocalizer<RESOURCES> stringLocalizer, RESOURCES enumVal, params object[] arguments)
        {
            return stringLocalizer.GetString(enumVal.ToString(), arguments);
        }

        public static LocalizedString GetString(this IStringLocalizer<RESOURCES> stringLocalizer, RESOURCES enumVal)
        {
            return stringLocalizer.GetString(enumVal.ToString());
        }
    }

    /// <summary>
    /// Keys of the program's own texts; numbers are explicit, new keys are appended.
    /// </summary>
    public enum RESOURCES
    {
        labelConvertStatusConnectionError = 0,
        labelConvertStatusDownloadError = 1,
        labelConvertStatusError = 2,
        labelConvertStatusFinished = 3,
        labelConvertStatusInProgress = 4,
        labelConvertStatusMissingInput = 5,
        labelConvertStatusNotConnected = 6,
        labelConvertStatusQueued = 7,
        labelConvertStatusSearching = 8,
        labelConvertStatusStopped = 9,
        labelConvertStatusStopping = 10,
        labelConvertStatusUploadError = 11,
        labelConvertStatusWarning = 12,
        labelDicomCStoreLocalAETitle = 13,
        labelDicomCStoreRemoteAETitle = 14,
        labelDicomSTOWRSUserName = 15,
        labelErrorSettingsFileVersion = 16,
        labelLicHandlingActivated = 17,
        labelLicHandlingActivatedUntil = 18,
        labelLicHandlingConvertFromCaseManager = 19,
        labelLicHandlingConvertToCaseManager = 20,
        labelLicHandlingConvertToLocal = 21,
        labelLicHandlingDICOMToMRXS = 22,
        labelLicHandlingISYNTAXToMRXS = 23,
        labelLicHandlingMRXSToANNOTATIONXML = 24,
        labelLicHandlingMRXSToDICOM = 25,
        labelLicHandlingMRXSToMRXS = 26,
        labelLicHandlingMRXSToROCHETIFF = 27,
        labelLicHandlingMRXSToSVS = 28,
        labelLicHandlingMRXSToTIFF = 29,
        labelLicHandlingNDPToMRXS = 30,
        labelLicHandlingNotActivated = 31,
        labelLicHandlingNotLicensed = 32,
        labelLicHandlingOMETIFFToMRXS = 33,
        labelLicHandlingPLAINIMAGEToMRXS = 34,
        labelLicHandlingROCHETIFFToMRXS = 35,
        labelLicHandlingSVSToMRXS = 36,
        labelLicHandlingTIFFToMRXS = 37,
        labelLicenseError = 38,
        labelPropertyBarcodeAutoPlacement = 39,
        labelPropertyDicomSubtypeTiledFull = 40,
        labelPropertyDicomSubtypeTiledSparseMorton = 41,
        labelPropertyDicomSubtypeTiledSparseNormal = 42,
        labelPropertyMoveInputSlide = 43,
        labelPropertyMoveInputSlideLocal = 44,
        labelPropertySendDicomSeriesUID_DCM_to_MRXS = 45,
        labelPropertySendDicomSeriesUID_MRXS_to_DCM = 46,
        labelTimeSeriesPostfix = 47,
        labelInputFormatMrxs = 100,
        labelInputFormatDicom = 101,
        labelInputFormatISyntax = 102,
        labelInputFormatHamamatsu = 103,
        labelInputFormatAperio = 104,
        labelInputFormatOmeTiff = 105,
        labelInputFormatRocheTiff = 106,
        labelInputFormatImage = 107,
        labelSourceLocalFolder = 108,
        labelCaseViewerInput = 109,
        labelInputFolderRecursive = 110,
        labelSelectAll = 111,
        labelDeleteInputSlide = 112,
        labelAddSlides = 113,
        labelEditCommand = 114,
        labelRemoveCommands = 115,
        labelStartQueue = 116,
        labelLicence = 117,
        labelLicenceReactivate = 118,
        labelExternalCallSettings = 119,
        labelServerLinkSettingsRX = 120,
        labelServerLinkSettingsDX = 121,
        labelColumnInput = 122,
        labelColumnOutput = 123,
        labelColumnStatus = 124,
        labelConversionResult = 125,
    }
}
