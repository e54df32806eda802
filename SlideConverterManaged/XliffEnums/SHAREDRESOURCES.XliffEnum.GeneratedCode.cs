/*
 * Lets a string localizer typed on SHAREDRESOURCES be queried with an enum member instead of a
 * string key. Each extension method turns the member into its name with ToString and forwards it,
 * with or without format arguments, to the localizer's string-key GetString; the underscore
 * overloads are short aliases that do exactly the same. The enum supplies the keys for the error,
 * info and warning messages.
 */
namespace SlideConverterManaged.XliffEnums
{
    using Microsoft.Extensions.Localization;

    public static class XliffStringLocalizerEnumExtension
    {
        /// <inheritdoc cref="XliffExtensions.GetString"/>
        public static LocalizedString GetString(this IStringLocalizer<SHAREDRESOURCES> stringLocalizer, SHAREDRESOURCES enumVal, params object[] arguments)
        {
            // The key is the member name, not its number:
            // GetString(SHAREDRESOURCES.E_CNV_ERROR_WRITE_ERROR, path) looks up
            // "E_CNV_ERROR_WRITE_ERROR" and passes path as a format argument. Since the first
            // argument is now a string, this binds to the library's string overload and does not
            // recurse into these methods.
            return stringLocalizer.GetString(enumVal.ToString(), arguments);
        }

        /// <inheritdoc cref="XliffExtensions.GetString"/>
        public static LocalizedString GetString(this IStringLocalizer<SHAREDRESOURCES> stringLocalizer, SHAREDRESOURCES enumVal)
        {
            // With no extra arguments C# picks this overload over the params one, because it
            // applies without expanding an array.
            return stringLocalizer.GetString(enumVal.ToString());
        }

        /// <inheritdoc cref="XliffExtensions.GetString"/>
        public static LocalizedString _(this IStringLocalizer<SHAREDRESOURCES> stringLocalizer, SHAREDRESOURCES enumVal, params object[] arguments)
        {
            // Identical to the GetString overload above, so both names can be used interchangeably
            // at call sites.
            return stringLocalizer.GetString(enumVal.ToString(), arguments);
        }

        /// <inheritdoc cref="XliffExtensions.GetString"/>
        public static LocalizedString _(this IStringLocalizer<SHAREDRESOURCES> stringLocalizer, SHAREDRESOURCES enumVal)
        {
            // A value that is not a declared member, such as (SHAREDRESOURCES)99, gives ToString
            // the text "99", which then becomes the key.
            return stringLocalizer.GetString(enumVal.ToString());
        }
    }

    /// <summary>
    /// Values are explicit and run from 0 to 80 without gaps. Renaming a member changes the key
    /// looked up in the resource file, so names must match the resource entries; the numbers take
    /// no part in the lookup.
    /// </summary>
    public enum SHAREDRESOURCES
    {
        E_CNV_ERROR_CANNOT_OPEN_SLIDE = 0,
        E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT = 1,
        E_CNV_ERROR_CONNECTION_ATTEMPT_TIMED_OUT = 2,
        E_CNV_ERROR_CONNECTION_REFUSED = 3,
        E_CNV_ERROR_DCM_ABORT = 4,
        E_CNV_ERROR_DCM_ABSTRACT_NUMBER = 5,
        E_CNV_ERROR_DCM_ACCEPTED_CONTEXT = 6,
        E_CNV_ERROR_DCM_ASSOCIATION_ABORTED = 7,
        E_CNV_ERROR_DCM_ASSOCIATION_OPEN = 8,
        E_CNV_ERROR_DCM_ASSOCIATION_REJECTED = 9,
        E_CNV_ERROR_DCM_ASSOCIATION_REJECTED_CALLEDAE = 10,
        E_CNV_ERROR_DCM_ASSOCIATION_REJECTED_CALLINGAE = 11,
        E_CNV_ERROR_DCM_BAD_INIT_PDU_TYPE = 12,
        E_CNV_ERROR_DCM_BAD_PDU_TYPE = 13,
        E_CNV_ERROR_DCM_BOT_OVERFLOW = 14,
        E_CNV_ERROR_DCM_DATASET_VALIDATION = 15,
        E_CNV_ERROR_DCM_DATA_RECEIVED_TOO_SHORT = 16,
        E_CNV_ERROR_DCM_EMPTY_CONTAINER_ID = 17,
        E_CNV_ERROR_DCM_EMPTY_SPECIMEN_ID = 18,
        E_CNV_ERROR_DCM_EMPTY_SPECIMEN_UID = 19,
        E_CNV_ERROR_DCM_FILE_PATH_COLLISION = 20,
        E_CNV_ERROR_DCM_IMAGEING = 21,
        E_CNV_ERROR_DCM_IMAGE_ORIENTATION = 22,
        E_CNV_ERROR_DCM_INVALID_COMMAND_RETURNED = 23,
        E_CNV_ERROR_DCM_INVALID_DATA_IN_DATASET = 24,
        E_CNV_ERROR_DCM_INVALID_PATIENT_SEX = 25,
        E_CNV_ERROR_DCM_NO_SUCH_HOST_IS_KNOWN = 26,
        E_CNV_ERROR_DCM_REMOTE_PCID = 27,
        E_CNV_ERROR_DCM_SCP = 28,
        E_CNV_ERROR_DCM_STUDY_INSTANCE_UID_EMPTY = 29,
        E_CNV_ERROR_DCM_TRANSFER = 30,
        E_CNV_ERROR_DCM_TRANSFER_SYNTAX = 31,
        E_CNV_ERROR_DCM_UNSUPPORTED_TRANSFER_SYNTAX = 32,
        E_CNV_ERROR_DCM_ZERO_BYTES_READ = 33,
        E_CNV_ERROR_DIRECTORY_LOCKED_FOR_DELETE = 34,
        E_CNV_ERROR_FILE_LOCKED_FOR_DELETE = 35,
        E_CNV_ERROR_IMAGE_CODEC_FAILED = 36,
        E_CNV_ERROR_INVALID_ANNOTATION_GUID = 37,
        E_CNV_ERROR_INVALID_SLIDE_FORMAT = 38,
        E_CNV_ERROR_MAX_PIXEL_SIZE_FOR_NONTILED_IMAGE_EXCEEDED = 39,
        E_CNV_ERROR_NOT_A_DIGITAL_SLIDE = 40,
        E_CNV_ERROR_NOT_ENOUGH_SPACE_ON_DISK = 41,
        E_CNV_ERROR_ORDINARY_TIFF_EXCEEDS_SIZE_LIMIT = 42,
        E_CNV_ERROR_SCAN_MAP_IS_EMPTY = 43,
        E_CNV_ERROR_SOP_CLASS_NOT_SUPPORTED = 44,
        E_CNV_ERROR_SOURCE_DIR_INACCESSIBLE = 45,
        E_CNV_ERROR_TIFF_FILE_OPEN_ERROR = 46,
        E_CNV_ERROR_TILE_STREAM_ERROR = 47,
        E_CNV_ERROR_UNDEFINED_ERROR = 48,
        E_CNV_ERROR_WRITE_ERROR = 49,
        E_CNV_INFO_CLOSING_INPUT_AND_OUTPUT_SLIDE = 50,
        E_CNV_INFO_CONVERTING_HISTOGRAM_DATA = 51,
        E_CNV_INFO_DICOM_SLIDE_SERIES_UID = 52,
        E_CNV_INFO_DICOM_STUDY_INSTANCE_UID = 53,
        E_CNV_INFO_IMAGE_TRANSFER = 54,
        E_CNV_INFO_MASK_IMAGE_TRANSFER = 55,
        E_CNV_INFO_OPENING_SLIDE = 56,
        E_CNV_INFO_PERFORMED_SLIDE_TRANSFER = 57,
        E_CNV_INFO_READING_OTHER_BINARY_DATA = 58,
        E_CNV_INFO_READING_PARAMETERS = 59,
        E_CNV_INFO_READING_POSITION_BUFFER = 60,
        E_CNV_INFO_READING_SCAN_INFO = 61,
        E_CNV_INFO_READING_SINGLE_IMAGES = 62,
        E_CNV_INFO_TRANSFERONLY_MODE = 63,
        E_CNV_INFO_WRITING_ANNOTATION_METADATA_FILE = 64,
        E_CNV_INFO_WRITING_NONHIERARCHICAL_LAYERS = 65,
        E_CNV_INFO_WRITING_OTHER_BINARY_DATA = 66,
        E_CNV_INFO_WRITING_PARAMETERS = 67,
        E_CNV_INFO_WRITING_POSITION_BUFFER = 68,
        E_CNV_INFO_WRITING_SCAN_INFO = 69,
        E_CNV_INFO_WRITING_SINGLE_IMAGES = 70,
        E_CNV_WARNING_DCM_3D_ANNOTATIONS_NOT_SUPPORTED = 71,
        E_CNV_WARNING_DCM_GENERAL = 72,
        E_CNV_WARNING_INCOMPATIBLE_ANNOTATIONS_IGNORED = 73,
        E_CNV_WARNING_NO_PATIENT_DATA_AVAILABLE = 74,
        E_CNV_WARNING_TOO_MANY_ANNOTATIONS_IN_INPUT_SLIDE = 75,
        /// <summary>
        /// The members from here on sit after the warnings instead of among the other errors;
        /// position only decides the numeric value, and a new member added at the end as 81 leaves
        /// every existing number unchanged.
        /// </summary>
        E_CNV_ERROR_OPERATING_SYSTEM_SPECIFIC = 76,
        E_CNV_ERROR_DCM_SERVER_COMMUNICATION = 77,
        E_CNV_ERROR_DCM_STOW_NOT_ALL_INSTANCES_HAVE_BEEN_UPLOADED = 78,
        E_CNV_ERROR_DCM_STOW_PARTLY_UPLOADED_STUDY = 79,
        E_CNV_ERROR_DCM_STOW_HTTP_RESPONSE_CODE = 80,
    }
}
