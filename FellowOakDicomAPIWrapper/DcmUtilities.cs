/*
 * Turns DICOM JSON text into fo-dicom datasets and pulls string lists out of response sequences.
 * ConvertJsonStringToDicom wraps the parsed dataset in a DcmDataSet. The success and failure UID
 * lists both go through GetSequenceFromJson, which takes the sequence tag and collects
 * ReferencedSOPInstanceUID from each item. GetRetrieveURLListFromJson repeats the same
 * parse-and-check steps on ReferencedSOPSequence but collects RetrieveURL instead.
 */
using _fenlaVik.Interfaces;
using FellowOakDicom;
using FellowOakDicom.Serialization;
using System.Collections.Generic;

namespace FellowOakDicomAPIWrapper
{
    public class DcmUtilities : IDcmUtilities
    {
        public IDcmDataSet ConvertJsonStringToDicom(string json, bool autoValidate = true)
        {
            // No try block here, so any exception from parsing reaches the caller, unlike the list
            // methods below.
            return new DcmDataSet(DicomJson.ConvertJsonToDicom(json, autoValidate));
        }

        public List<string> GetSuccessfullyUploadedInstanceUIDListFromJson(string json)
        {
            return GetSequenceFromJson(json, DicomTag.ReferencedSOPSequence);
        }

        /// <summary>
        /// Returns null for JSON that cannot be parsed, a missing sequence or an empty sequence.
        /// Items without a RetrieveURL are skipped.
        /// </summary>
        public List<string>? GetRetrieveURLListFromJson(string json)
        {
            FellowOakDicom.DicomDataset ds;
            try
            {
                ds = FellowOakDicom.Serialization.DicomJson.ConvertJsonToDicom(json, false);
            }
            catch
            {
                // The bare catch turns any parse exception into null, so callers cannot tell bad
                // JSON from a missing sequence.
                return null;
            }

            if (!ds.Contains(DicomTag.ReferencedSOPSequence))
                return null;

            FellowOakDicom.DicomSequence sq = ds.GetSequence(DicomTag.ReferencedSOPSequence);
            if (sq.Items.Count == 0)
                return null;

            List<string> urls = new List<string>();
            string s;
            // A non-empty sequence whose items all lack RetrieveURL gives an empty list, not null.
            foreach (FellowOakDicom.DicomDataset iterItem in sq.Items)
                if (iterItem.TryGetSingleValue(DicomTag.RetrieveURL, out s))
                    urls.Add(s);

            return urls;
        }

        public List<string> GetFailUploadedInstanceUIDListFromJson(string json)
        {
            // Same steps as the success list; only the sequence tag differs.
            return GetSequenceFromJson(json, DicomTag.FailedSOPSequence);
        }

        /// <summary>
        /// Returns null, not an empty list, for input that cannot be parsed, a missing tag or an
        /// empty sequence. Parsing runs without validation.
        /// </summary>
        private static List<string> GetSequenceFromJson(string json, DicomTag tag)
        {
            DicomDataset ds;
            try
            {
                ds = DicomJson.ConvertJsonToDicom(json, false);
            }
            catch
            {
                return null;
            }

            if (!ds.Contains(tag))
                return null;

            DicomSequence sq = ds.GetSequence(tag);
            if (sq.Items.Count == 0)
                return null;

            List<string> uids = new List<string>();
            string s;
            // Items without ReferencedSOPInstanceUID are skipped, so the list can be shorter than
            // the sequence, or empty.
            foreach (FellowOakDicom.DicomDataset iterItem in sq.Items)
                if (iterItem.TryGetSingleValue(DicomTag.ReferencedSOPInstanceUID, out s))
                    uids.Add(s);

            return uids;
        }
    }
}
