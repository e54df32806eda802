namespace SlideConverterManagedInterface;

/// <summary>
/// Slide file formats. The SF_ names are canonical and are numbered like the native
/// TDH_FILE_FORMAT (the order of the "TDH_FF_*" names), because FormatChecker casts between the
/// two by number. The other names are the same formats under the names used across the program.
/// </summary>
public enum SlideFormat
{
	SF_NOT_IMPLEMENTED = 0,
	SF_HL7 = 1,
	SF_NanoZoomer = 2,
	SF_VMS = 3,
	SF_VMU = 4,
	SF_Aperio = 5,
	SF_SIS = 6,
	SF_ACI = 7,
	SF_AFI = 8,
	SF_NDPIS = 9,
	SF_TIFF_SIMPLE = 10,
	SF_TIFF = 11,
	SF_JPG = 12,
	SF_PNG = 13,
	SF_BMP = 14,
	SF_JP2 = 15,
	SF_JP2T = 16,
	SF_OME_TIFF = 17,
	SF_ROCHE_TIFF = 18,
	SF_JPEG_XR = 19,
	SF_DICOM = 20,
	SF_Folder = 21,
	SF_ISyntax = 22,
	SF_XML = 23,
	TDH_SLIDEFORMAT_TILEDTIFF = 24,
	OMETIFPYRAMID = 25,
	FORMAT_ANY = 26,

	// MRXS
	TDH_SLIDEFORMAT_MIRAX = SF_HL7, eFormat_MRXS = SF_HL7, eMrxs = SF_HL7, MRXS = SF_HL7,
	// DICOM
	TDH_SLIDEFORMAT_DICOM = SF_DICOM, eFormat_DCM = SF_DICOM, eDicom = SF_DICOM, DICOM = SF_DICOM,
	// iSyntax
	TDH_SLIDEFORMAT_ISYNTAX = SF_ISyntax, ePhilipsDp600 = SF_ISyntax,
	// Aperio SVS
	TDH_SLIDEFORMAT_APERIO = SF_Aperio, eAperio = SF_Aperio,
	// Hamamatsu NDPI
	TDH_SLIDEFORMAT_HAMAMATSU = SF_NanoZoomer, eNdpi = SF_NanoZoomer, HAMAMATSU = SF_NanoZoomer,
	// Hamamatsu VMS
	VMS = SF_VMS,
	// OME-TIFF
	TDH_SLIDEFORMAT_OMETIFF = SF_OME_TIFF, eOmeTiff = SF_OME_TIFF, sfOMETIFF = SF_OME_TIFF, OMETIF = SF_OME_TIFF,
	// Roche (tiled) TIFF
	TDH_SLIDEFORMAT_ROCHE_TIFF = SF_ROCHE_TIFF, eTiffPyramid = SF_ROCHE_TIFF, sfTILEDTIFF = SF_ROCHE_TIFF,
	// generic (pyramidal) TIFF
	eTiff = SF_TIFF, TIFF = SF_TIFF, sfPYRAMIDAL_GENERIC_TIFF = SF_TIFF,
	// simple TIFF
	sfGENERIC_TIFF = SF_TIFF_SIMPLE,
	// plain image
	TDH_SLIDEFORMAT_IMAGE = SF_JPG, ePlainImage = SF_JPG, sfIMAGE = SF_JPG, PLUS = SF_JPG,
	// annotation XML
	TDH_SLIDEFORMAT_ANNOT_XML = SF_XML,
	// tiled TIFF output
	TIFFTILED = TDH_SLIDEFORMAT_TILEDTIFF,
}
