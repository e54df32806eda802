/*
 * Defines what to do with the source after conversion, the states a conversion job moves through,
 * and which caller started it. ConvertStatus and CallerApp give explicit numbers, so each member's
 * integer value stays fixed even if members are reordered.
 */
namespace Converter
{
    public enum SourcePostConversionAction
    {
        NoAction,
        Delete,
        Move
    }

    public enum ConvertStatus
    {
        Queued = 0,
        InProgress = 1,
        Error = 2,
        InitError = 3,
        UploadError = 4,
        DownloadError = 5,
        Stopping = 6,
        Stopped = 7,
        MissingInput = 8,
        Finished = 9,
        ConnectionError = 10,
        Warning = 11,
        Searching = 12,
        NotConnected = 13,
    }

    public enum CallerApp
    {
        Manual = 0,
        CaseViewer = 1,
        TMA = 2,
        ExternalCommand = 3,
        Scanner = 4,
        FolderMonitoring = 5,
        ServerLink = 6
    }
}
