// Stand-in for the native (COM) slide library SlideConverter2: its format checker.
// Placeholder until the format checker is written.
#nullable disable
using System;

namespace SlideConverter2.wrapper
{
    public class DirectoryInfoTDHClass : DirectoryInfoTDH
    {
        public void CheckFileFormat(string path, ref TDH_FILE_FORMAT format) => throw new NotImplementedException();
        public void CheckTiffFormat(string path, ref TDH_FILE_FORMAT format) => throw new NotImplementedException();
        public void GetMasterFilesOfSlidesInDirectory(string directory, TDH_FILE_FORMAT format, bool dedicatedMasterFiles, ref object masterFiles) => throw new NotImplementedException();
        public void GetInvolvedFilesOfMasterFileInDirectory(string directory, string masterFile, int timeSeriesIndex, TDH_FILE_FORMAT format, ref object files) => throw new NotImplementedException();
        public void SetMetadata(object parameters) => throw new NotImplementedException();
    }
}
