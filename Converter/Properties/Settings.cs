using System;
using System.Configuration;
using System.IO;

namespace Converter.Properties
{
    /// <summary>
    /// The program's own settings (user settings are kept in the user's user.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Culture name of the user interface; empty uses the config file's defaultLanguage.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ApplicationLanguage
        {
            get => (string)this[nameof(ApplicationLanguage)];
            set => this[nameof(ApplicationLanguage)] = value;
        }

        /// <summary>
        /// The appSettings file (defaultLanguage, oem, userVersion, buildVersion, copyright) in
        /// the program folder.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("Converter.config")]
        public string configFile => (string)this[nameof(configFile)];

        /// <summary>
        /// Version of the program that last saved these settings.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public double SettingsVersion
        {
            get => (double)this[nameof(SettingsVersion)];
            set => this[nameof(SettingsVersion)] = value;
        }

        /// <summary>
        /// SlideFormat number preselected for slides handed over by the case viewer (1 = MRXS).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int PreferredOutputFormat
        {
            get => (int)this[nameof(PreferredOutputFormat)];
            set => this[nameof(PreferredOutputFormat)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OmeTiffMultipleSlidesInDirectories
        {
            get => (bool)this[nameof(OmeTiffMultipleSlidesInDirectories)];
            set => this[nameof(OmeTiffMultipleSlidesInDirectories)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OmeTiffExpectDedicatedMasterFiles
        {
            get => (bool)this[nameof(OmeTiffExpectDedicatedMasterFiles)];
            set => this[nameof(OmeTiffExpectDedicatedMasterFiles)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastFolder
        {
            get => (string)this[nameof(LastFolder)];
            set => this[nameof(LastFolder)] = value;
        }

        /// <summary>
        /// Bounds of the pixel size (µm) the Switches dialog accepts for plain images.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0.01")]
        public double MinResolution
        {
            get => (double)this[nameof(MinResolution)];
            set => this[nameof(MinResolution)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double MaxResolution
        {
            get => (double)this[nameof(MaxResolution)];
            set => this[nameof(MaxResolution)] = value;
        }

        /// <summary>
        /// Folder of the daily conversion logs; empty means the Logs folder beside the error log.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Logfolder
        {
            get
            {
                string folder = (string)this[nameof(Logfolder)];
                return folder.Length > 0 ? folder : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Converter", "Logs");
            }
            set => this[nameof(Logfolder)] = value;
        }

        /// <summary>
        /// Conversion logs older than this are deleted at start; 0 keeps them all.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")]
        public int MaxAgeOfLogFilesInDays
        {
            get => (int)this[nameof(MaxAgeOfLogFilesInDays)];
            set => this[nameof(MaxAgeOfLogFilesInDays)] = value;
        }
    }
}
