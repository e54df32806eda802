/// <summary>
/// Distinguishes the two server folder kinds, SFT_CCFOLDER and SFT_CCBARCODEPARSE.
/// </summary>
public enum ServerFolderType
{
    SFT_CCFOLDER,
    SFT_CCBARCODEPARSE
}
