// Stand-in for the fo-dicom toolkit (not served here): the DICOM JSON model reader (PS3.18 F.2).
// Newtonsoft.Json does the tokenizing. VRs are not validated.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FellowOakDicom.Serialization
{
    public static class DicomJson
    {
        private static readonly string[] s_PersonNameGroups = { "Alphabetic", "Ideographic", "Phonetic" };

        /// <summary>
        /// Throws on malformed JSON, a top level that is not an object, or a key that is not a
        /// tag of 8 hex digits.
        /// </summary>
        public static DicomDataset ConvertJsonToDicom(string json, bool autoValidate = true)
        {
            JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            JToken root = JToken.ReadFrom(reader);
            if (reader.Read())
                throw new JsonReaderException("Additional text after the JSON object");
            return ReadDataset((JObject)root);
        }

        private static DicomDataset ReadDataset(JObject json)
        {
            DicomDataset dataset = new DicomDataset();
            foreach (JProperty attribute in json.Properties())
            {
                if (attribute.Name.Length != 8)
                    throw new FormatException("Not a DICOM tag: " + attribute.Name);
                DicomTag tag = (DicomTag)uint.Parse(attribute.Name, NumberStyles.HexNumber);
                string vr = (string)attribute.Value["vr"];
                JArray values = attribute.Value["Value"] as JArray ?? new JArray();
                string inlineBinary = (string)attribute.Value["InlineBinary"];

                if (vr == "SQ")
                    dataset.AddOrUpdate(new DicomSequence(tag, values.Select(item => ReadDataset((JObject)item)).ToArray()));
                else if (inlineBinary != null)
                    dataset.AddOrUpdate(new DicomItem(tag, vr, Convert.FromBase64String(inlineBinary)));
                else
                    dataset.AddOrUpdate(new DicomItem(tag, vr, values.Select(ReadValue).ToArray()));
            }
            return dataset;
        }

        /// <summary>
        /// A person name object becomes "Alphabetic=Ideographic=Phonetic", null an empty value.
        /// </summary>
        private static object ReadValue(JToken value)
        {
            if (value is JObject personName)
                return string.Join("=", s_PersonNameGroups.Select(group => (string)personName[group] ?? "")).TrimEnd('=');
            return ((JValue)value).Value ?? "";
        }
    }
}
