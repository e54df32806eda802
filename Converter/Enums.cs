/// <summary>
/// Lists where a file lives (local or a server kind) and where a barcode comes from.
/// </summary>
public enum FileType
{
    FT_LOCAL,
    FT_CC_SERVER,
    FT_DICOM_SERVER,
    FT_DICOM_SERVER_STOWRS
}

public enum BarcodeSource
{
    BCS_BARCODE,
    BCS_SLIDENAME
}
