/*
 * Declares groups of user-scoped application settings, one sealed class per input format and kind
 * of start, each reached through one static synchronized instance. The base class reads and writes
 * the output format through the settings indexer, under a name built from the runtime class name.
 * The switch base class registers its further settings at construction by copying the declared
 * output-format property, so they share its scope and provider, and only the name, type and
 * default differ. Classes that derive only from the plain base therefore carry nothing but the
 * output format.
 */
using System;
using System.Configuration;

namespace Converter.DefaultParameters
{
    /// <summary>
    /// A set of default parameters for one input format and one kind of start (external call,
    /// server link, folder monitoring). Every setting is named &lt;Class&gt;_&lt;suffix&gt;, the
    /// form App.loadParameters reads; the output format (1 = MRXS) is declared by each class.
    /// </summary>
    public abstract class DefaultParametersBase<T> : ApplicationSettingsBase where T : DefaultParametersBase<T>, new()
    {
        /// <summary>
        /// Each closed generic type has its own static, so every concrete class gets exactly one
        /// instance, created on first use and wrapped by Synchronized so several threads can use
        /// it.
        /// </summary>
        public static T Default { get; } = (T)Synchronized(new T());

        /// <summary>
        /// The key comes from the runtime class, not from T: for MrxsInput it is
        /// MrxsInput_outputformat. Each concrete class must therefore declare a setting with
        /// exactly that name, or the indexer finds no property.
        /// </summary>
        protected int OutputFormat
        {
            get => (int)this[GetType().Name + "_outputformat"];
            set => this[GetType().Name + "_outputformat"] = value;
        }
    }

    /// <summary>
    /// Default parameters that also carry every switch App.loadParameters applies and the
    /// Switches dialog edits. The defaults convert into a local folder.
    /// </summary>
    public abstract class SwitchParametersBase<T> : DefaultParametersBase<T> where T : SwitchParametersBase<T>, new()
    {
        /// <summary>
        /// Being static in a generic class, the table, including the MyDocuments path of the
        /// running user in its first entry, is built once per concrete class. Defaults are strings
        /// that the settings provider converts to the given type: for MrxsInput, ("pixelaccuracy",
        /// int, "6") becomes the int setting MrxsInput_pixelaccuracy with default 6, and
        /// "SFT_CCFOLDER" is read as the ServerFolderType member of that name.
        /// </summary>
        private static readonly (string Suffix, Type Type, string Default)[] ms_Switches =
        {
            ("outputfolder", typeof(string), Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)),
            ("outputtype", typeof(int), "0"),
            ("outputserver", typeof(string), ""),
            ("outputusername", typeof(string), ""),
            ("outputpassword", typeof(string), ""),
            ("outputsecureconnection", typeof(bool), "True"),
            ("outpututilization", typeof(int), "0"),
            ("outputserverfolder", typeof(string), ""),
            ("outputservertype", typeof(ServerFolderType), "SFT_CCFOLDER"),
            ("outputbarcoderegex", typeof(string), ""),
            ("ServerSideBarcodeParsingUseBarcode", typeof(bool), "True"),
            ("hamamatsubrightness", typeof(double), "0"),
            ("hamamatsucontrast", typeof(double), "0"),
            ("hamamatsugamma", typeof(double), "1"),
            ("rotate", typeof(bool), "False"),
            ("resolution", typeof(double), "0.25"),
            ("transferonly", typeof(bool), "False"),
            ("ExtendedFocusOnly", typeof(bool), "False"),
            ("AnonymizeSlide", typeof(bool), "False"),
            ("archiveannotations", typeof(bool), "False"),
            ("ExportAnnotationMetadata", typeof(bool), "False"),
            ("MaxNumberOfTransferredAnnotations", typeof(int), "-1"),
            ("copyorganstaining", typeof(bool), "False"),
            ("ActionForInputSlideOfFinishedConversions", typeof(int), "0"),
            ("ActionForInputSlideOfWarningConversions", typeof(int), "0"),
            ("ActionForInputSlideOfFailedConversions", typeof(int), "0"),
            ("FinishedMoveFolder", typeof(string), ""),
            ("WarningMoveFolder", typeof(string), ""),
            ("FailedMoveFolder", typeof(string), ""),
            ("basicoffset", typeof(bool), "True"),
            ("pixelaccuracy", typeof(int), "6"),
            ("xyaccuracy", typeof(int), "6"),
            ("depthaccuracy", typeof(int), "6"),
            ("sharedplanepos", typeof(bool), "False"),
            ("sharedopticalref", typeof(bool), "False"),
            ("tilepool", typeof(int), "0"),
            ("DicomSubtype", typeof(int), "0"),
            ("DicomUseExtendedOffsetTable", typeof(bool), "False"),
            ("DicomConvertAnnotations", typeof(bool), "False"),
            ("SendDicomSeriesUID", typeof(bool), "False"),
            ("DicomHostName", typeof(string), ""),
            ("DicomScpAet", typeof(string), ""),
            ("DicomScpAec", typeof(string), ""),
            ("DicomScpTcpIpPort", typeof(int), "104"),
            ("DicomSendingThreadLimit", typeof(int), "4"),
            ("DicomPerformHardStop", typeof(bool), "False"),
            ("DicomStowRsURL", typeof(string), ""),
            ("DicomStowRsUserName", typeof(string), ""),
            ("DicomStowRsPassword", typeof(string), ""),
            ("DicomStowRsSendingThreadLimit", typeof(int), "4"),
            ("DicomStowRsPerformHardStop", typeof(bool), "False"),
            ("DicomStowRsTimeout", typeof(int), "300"),
            ("tiffcompressionchange", typeof(bool), "False"),
            ("tiffcompressiontype", typeof(int), "3"),
            ("tiffcompressionrate", typeof(int), "80"),
            ("tiledtiffcompressiontype", typeof(int), "0"),
            ("tiledtiffcompressionrate", typeof(int), "80"),
            ("tiledtiffcolor", typeof(int), "0"),
            ("tiffsize", typeof(int), "-1"),
            ("tiffzerobasedindex", typeof(bool), "False"),
            ("NonTiledTiffOutput", typeof(bool), "False"),
            ("NonTiledTiffAutoSelectZoomLevel", typeof(bool), "True"),
            ("zoomlevelresolution", typeof(int), "-1"),
            ("TiledTiffFileGeneration", typeof(int), "0"),
            ("TileSize", typeof(int), "512"),
            ("ChangeOutputMrxsCompression", typeof(bool), "False"),
            ("SelectedOutputMrxsCompressionType", typeof(int), "3"),
            ("JpegInMrxsCompressionRate", typeof(int), "80"),
        };

        /// <summary>
        /// The declared output-format property is looked up by name before any switch is added, so
        /// a concrete class that renames or drops its attributed &lt;Class&gt;_outputformat setting
        /// leaves nothing to copy.
        /// </summary>
        protected SwitchParametersBase()
        {
            // Registered like the declared output format: user scoped, same provider.
            SettingsProperty outputformat = Properties[GetType().Name + "_outputformat"];
            // The whole table is added at construction, so the switches exist only for classes
            // deriving from this one; DirMonMrxsInput, for instance, has no DirMonMrxsInput_rotate
            // setting.
            foreach (var (suffix, type, value) in ms_Switches)
            {
                // The copy constructor takes over the attributes, provider and serialization of
                // the output-format property, and then the name, type and default are replaced. In
                // ServerLinkMrxsInputDX, for example, the suffix "TileSize" yields
                // ServerLinkMrxsInputDX_TileSize, an int defaulting to 512.
                Properties.Add(new SettingsProperty(outputformat) { Name = GetType().Name + "_" + suffix, PropertyType = type, DefaultValue = value });
            }
        }
    }

    /// <summary>
    /// The class name is part of every stored key. Renaming the class means renaming this property
    /// as well, and it also changes the keys under which the saved values are found.
    /// </summary>
    public sealed class MrxsInput : SwitchParametersBase<MrxsInput>
    {
        /// <summary>
        /// The attribute makes this setting user scoped, the scope every switch copies. The
        /// accessor goes through the indexer under the same name, so the property and the indexer
        /// read one value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int MrxsInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DicomInput : SwitchParametersBase<DicomInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DicomInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class ISyntaxInput : SwitchParametersBase<ISyntaxInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int ISyntaxInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class AperioInput : SwitchParametersBase<AperioInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int AperioInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class HamamatsuInput : SwitchParametersBase<HamamatsuInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int HamamatsuInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class OmeTiffInput : SwitchParametersBase<OmeTiffInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int OmeTiffInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class RocheTiffInput : SwitchParametersBase<RocheTiffInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int RocheTiffInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class ImageInput : SwitchParametersBase<ImageInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int ImageInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    /// <summary>
    /// Each server-link class carries the full switch set under its own prefix, so the RX and DX
    /// defaults are stored apart even though the window edits both with MRXS input.
    /// </summary>
    public sealed class ServerLinkMrxsInputRX : SwitchParametersBase<ServerLinkMrxsInputRX>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int ServerLinkMrxsInputRX_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class ServerLinkMrxsInputDX : SwitchParametersBase<ServerLinkMrxsInputDX>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int ServerLinkMrxsInputDX_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    // Folder monitoring: only the output format, which LoadParametersDirMonitor reads.

    public sealed class DirMonMrxsInput : DefaultParametersBase<DirMonMrxsInput>
    {
        /// <summary>
        /// Derives from the plain base only, so this class stores nothing but its output format,
        /// with the same default as the matching switch class.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonMrxsInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DirMonDicomInput : DefaultParametersBase<DirMonDicomInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonDicomInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DirMonISyntaxInput : DefaultParametersBase<DirMonISyntaxInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonISyntaxInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DirMonAperioInput : DefaultParametersBase<DirMonAperioInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonAperioInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DirMonHamamatsuInput : DefaultParametersBase<DirMonHamamatsuInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonHamamatsuInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DirMonOmeTiffInput : DefaultParametersBase<DirMonOmeTiffInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonOmeTiffInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DirMonRocheTiffInput : DefaultParametersBase<DirMonRocheTiffInput>
    {
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonRocheTiffInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }

    public sealed class DirMonImageInput : DefaultParametersBase<DirMonImageInput>
    {
        /// <summary>
        /// As in every class here, the property name is the class name followed by _outputformat,
        /// which is the form the OutputFormat accessor builds.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int DirMonImageInput_outputformat { get => OutputFormat; set => OutputFormat = value; }
    }
}
