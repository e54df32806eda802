/*
 * Lists converter result codes as HRESULT-style values in a long-based enum. Members without an
 * explicit value take the previous member's value plus one, so each explicit anchor starts a run
 * of consecutive codes.
 */
namespace Converter;

public enum ConversionResultID : long
{
    /// <summary>
    /// These two use the Win32-facility HRESULT form, with the Win32 error code in the low word.
    /// </summary>
    E_CNV_ERROR_DISK_FULL = unchecked(0x80070070),
    E_CNV_ERROR_OPERATION_IN_PROGRESS = unchecked(0x80070149),
    E_CNV_INFO_PERFORMED_SLIDE_TRANSFER = unchecked(0x30000000), 

    /// <summary>
    /// Anchors the general error run. For example, E_CNV_ERROR_IMAGE_CODEC_FAILED is 0xb0000001,
    /// and E_CNV_ERROR_CANNOT_OPEN_SLIDE is 0xb0000008.
    /// </summary>
    E_CNV_ERROR_CANNOT_RECOGNIZE_FILE_FORMAT = unchecked(0xb0000000),
    E_CNV_ERROR_IMAGE_CODEC_FAILED,
    E_CNV_ERROR_ORDINARY_TIFF_EXCEEDS_SIZE_LIMIT,
    E_CNV_ERROR_NOT_A_DIGITAL_SLIDE,
    E_CNV_ERROR_INVALID_ANNOTATION_GUID,
    E_CNV_ERROR_SOURCE_DIR_INACCESSIBLE,
    E_CNV_ERROR_SCAN_MAP_IS_EMPTY,
    E_CNV_ERROR_MAX_PIXEL_SIZE_FOR_NONTILED_IMAGE_EXCEEDED,
    E_CNV_ERROR_CANNOT_OPEN_SLIDE,
    /// <summary>
    /// Anchors the DICOM run at 0xb0000100, counting up to 0xb0000111 for
    /// E_CNV_ERROR_DCM_TRANSFER_SYNTAX.
    /// </summary>
    E_CNV_ERROR_DCM_FILE_PATH_COLLISION = unchecked(0xb0000100),
    E_CNV_ERROR_DCM_BOT_OVERFLOW,
    E_CNV_ERROR_DCM_BAD_INIT_PDU_TYPE,
    E_CNV_ERROR_DCM_BAD_PDU_TYPE,
    E_CNV_ERROR_DCM_ASSOCIATION_REJECTED,
    E_CNV_ERROR_DCM_TRANSFER,
    E_CNV_ERROR_DCM_UNSUPPORTED_TRANSFER_SYNTAX,
    E_CNV_ERROR_DCM_ABSTRACT_NUMBER,
    E_CNV_ERROR_DCM_ASSOCIATION_OPEN,
    E_CNV_ERROR_DCM_ABORT,
    E_CNV_ERROR_DCM_INVALID_COMMAND_RETURNED,
    E_CNV_ERROR_DCM_ASSOCIATION_ABORTED,
    E_CNV_ERROR_DCM_DATA_RECEIVED_TOO_SHORT,
    E_CNV_ERROR_DCM_ACCEPTED_CONTEXT,
    E_CNV_ERROR_DCM_ZERO_BYTES_READ,
    E_CNV_ERROR_DCM_REMOTE_PCID,
    E_CNV_ERROR_DCM_SCP,
    E_CNV_ERROR_DCM_TRANSFER_SYNTAX,
    /// <summary>
    /// The explicit values 0x113, 0x115 and 0x118 leave 0x112, 0x114, 0x116 and 0x117 without a
    /// member here.
    /// </summary>
    E_CNV_ERROR_DCM_INVALID_DATA_IN_DATASET = unchecked(0xb0000113),
    E_CNV_ERROR_DCM_IMAGEING = unchecked(0xb0000115),
    E_CNV_ERROR_DCM_DATASET_VALIDATION = unchecked(0xb0000118),
    /// <summary>
    /// Starts a new run, so E_CNV_ERROR_SOP_CLASS_NOT_SUPPORTED is 0xb0000126.
    /// </summary>
    E_CNV_ERROR_DCM_NO_SUCH_HOST_IS_KNOWN = unchecked(0xb0000121),
    E_CNV_ERROR_DCM_ASSOCIATION_REJECTED_CALLEDAE,
    E_CNV_ERROR_DCM_ASSOCIATION_REJECTED_CALLINGAE,
    E_CNV_ERROR_CONNECTION_ATTEMPT_TIMED_OUT,
    E_CNV_ERROR_CONNECTION_REFUSED,
    E_CNV_ERROR_SOP_CLASS_NOT_SUPPORTED,

}
