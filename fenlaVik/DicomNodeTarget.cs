namespace _fenlaVik
{
    /// <summary>
    /// The target that sends the output to a DICOM node; the interop module only holds it for
    /// its native wrapper.
    /// </summary>
    public class DicomNodeTarget
    {
    }
}
