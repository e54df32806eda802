namespace Converter;

/// Not scanned, finished, started, failed
public enum ServerScanningState
{
    /// <summary>
    /// Values start at 20 and must stay fixed if persisted or compared numerically.
    /// </summary>
    NotScanned = 20,
    Scanned = 21,
    Scanning = 22,
    Failed = 23
}
