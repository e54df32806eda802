// Stand-in for the fo-dicom toolkit (not served here): its logging contracts. Nothing here calls
// a logger, so the interfaces carry no members.
namespace FellowOakDicom.Log
{
    public interface ILogManager
    {
    }

    public interface ILogger
    {
    }

    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
