/*
 * Mutable record of one sub-conversion: its format, path, error text and status.
 */
namespace Converter.Common;

public class SubCommand
{
    public SlideConverterManagedInterface.SlideFormat format { get; set; }
    public string path { get; set; }
    public string errormessage { get; set; }
    public ConvertStatus status { get; set; }
}
