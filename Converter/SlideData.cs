using System.Xml.Serialization;

namespace Converter
{
    /// <summary>
    /// One slide: a local file, or a slide on the slide server (inputtype FT_CC_SERVER).
    /// </summary>
    public class SlideData
    {
        public FileType inputtype { get; set; }
        public string name { get; set; }
        public string displayname { get; set; }
        public string displaypath { get; set; }
        public string path { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string servername { get; set; }
        public bool secureconnection { get; set; }
        public string sessionid { get; set; }
        /// <summary>
        /// 0 for normal use, 1 for the anonymising (DX) use of the server.
        /// </summary>
        public int utilization { get; set; }
        public string id { get; set; }
        public int thumbnail { get; set; }
        public AnnotationData annotationdata { get; set; }
        public CallerApp caller { get; set; }
        public CaseCenterSlideData ccdata { get; set; }
        public int time_series_index { get; set; }
    }

    /// <summary>
    /// The annotation region of a slide to convert. Polygon coordinates are all x values, then
    /// all y values; a circle is {x, y, radius}.
    /// </summary>
    public class AnnotationData
    {
        public string annotationid { get; set; }
        public string annotationname { get; set; }
        public AnnotationType type { get; set; }
        public long[] annotationcoords { get; set; }
    }

    /// <summary>
    /// Slide data kept on the slide server.
    /// </summary>
    public class CaseCenterSlideData
    {
        public string description { get; set; }
    }

    /// <summary>
    /// A folder on the slide server.
    /// </summary>
    public class FolderData
    {
        public string servername { get; set; }
        public string username { get; set; }
        public bool secureconnection { get; set; }
        public string sessionid { get; set; }
        public int utilization { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string serverpath { get; set; }
    }

    /// <summary>
    /// Credentials of a slide server; client is the live connection once one is made.
    /// </summary>
    public class ServerConnection
    {
        public string server { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public bool secure { get; set; }
        public int utilization { get; set; }
        [XmlIgnore]
        public ClCHand.wrapper.SeClientConnectionHandler client { get; set; }
    }

    /// <summary>
    /// How a DICOM output is tiled; stored as int in Command.swDicomSubtype.
    /// </summary>
    public enum DicomSubtype
    {
        TILED_FULL = 0,
        TILED_SPARSE_NORMAL = 1,
        TILED_SPARSE_MORTON = 2
    }
}
