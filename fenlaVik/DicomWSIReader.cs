/*
 * Declares an empty reader class with only a parameterless constructor.
 */
namespace _fenlaVik
{
    public class DicomWSIReader
    {

        public DicomWSIReader()
        {
        }
    }
}
