using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using Converter.Common;

namespace Converter
{
    /// <summary>
    /// The conversion queue on disk: Save writes the commands of the queue list to an XML file,
    /// Load reads them back for MainWindow.LoadQueue. Passwords are stored protected for the
    /// current Windows user (Common.StringProtection), never as plain text.
    /// </summary>
    public sealed class QueueDocument
    {
        private static readonly XmlSerializer ms_Serializer = new XmlSerializer(typeof(List<Command>), new XmlRootAttribute("Queue"));
        private static readonly string[] ms_PasswordElements = { nameof(SlideData.password), nameof(Command.swDicomStowRsPassword) };

        public static QueueDocument Instance { get; } = new QueueDocument();

        public string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Converter", "Queue.xml");

        private QueueDocument()
        {
        }

        /// <summary>
        /// Saves the commands shown in the main window's queue list.
        /// </summary>
        public bool Save()
        {
            return Save(((MainWindow)Application.Current.MainWindow).listFilesSelected.Items.OfType<Command>());
        }

        public bool Save(IEnumerable<Command> commands)
        {
            try
            {
                var doc = new XDocument();
                using (var writer = doc.CreateWriter())
                {
                    ms_Serializer.Serialize(writer, commands.ToList());
                }
                foreach (XElement password in Passwords(doc))
                {
                    password.Value = StringProtection.Protect(password.Value, out string protectedPassword) ? protectedPassword : string.Empty;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                doc.Save(FilePath);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
                return false;
            }
        }

        /// <summary>
        /// The saved commands; empty when there is no saved queue or it cannot be read.
        /// </summary>
        public List<Command> Load()
        {
            if (!File.Exists(FilePath))
            {
                return new List<Command>();
            }
            try
            {
                XDocument doc = XDocument.Load(FilePath);
                foreach (XElement password in Passwords(doc))
                {
                    password.Value = password.Value.Length > 0 && StringProtection.Unprotect(password.Value, out string plain) ? plain : string.Empty;
                }
                using (var reader = doc.CreateReader())
                {
                    return (List<Command>)ms_Serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(ErrorLog.CallerInfo.GetCurrent(), ex);
                return new List<Command>();
            }
        }

        private static List<XElement> Passwords(XDocument doc)
        {
            return doc.Descendants().Where(e => ms_PasswordElements.Contains(e.Name.LocalName)).ToList();
        }
    }
}
