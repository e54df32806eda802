using _fenlaVik.Interfaces;
using FellowOakDicomAPIWrapper;

namespace _fenlaVik.Wrapper
{
    /// <summary>
    /// Hands out the DICOM toolkit wrappers behind their interfaces; one per process.
    /// </summary>
    public class WrapperFactory
    {
        public static WrapperFactory Instance { get; } = new WrapperFactory();

        public IDcmUtilities Utilities { get; } = new DcmUtilities();

        public IDcmDataSet NewDcmDataSet()
        {
            return new DcmDataSet();
        }
    }
}
