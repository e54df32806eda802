// Stand-in for a DICOMweb server's STOW-RS endpoint (PS3.18 10.5): takes POST <base>/studies with
// multipart/related; type="application/dicom", keeps each readable instance as <SOP Instance UID>.dcm
// in its folder and answers application/dicom+json with a ReferencedSOPSequence for what it stored
// and a FailedSOPSequence for parts it cannot read as DICOM (status 200 when all were stored, 409
// when none was, else 202). With credentials given, other Basic credentials get 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using FellowOakDicom;
using Newtonsoft.Json.Linq;

namespace StowRsServer
{
    /// <summary>
    /// Only a path ending in /studies is served here. The standard's POST to
    /// studies/{StudyInstanceUID}, which a DICOMweb server also accepts, gets 404 from this stub,
    /// and the segments before /studies are never checked against any base.
    /// </summary>
    public class StowRsListener : IDisposable
    {
        private const int c_CannotUnderstand = 0xC000;

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_Folder;
        private readonly string m_Authorization;

        public StowRsListener(int port, string folder, string user, string password)
        {
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_Folder = folder;
            if (user != null)
                m_Authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
        }

        public void Start()
        {
            Directory.CreateDirectory(m_Folder);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    try
                    {
                        Answer(context.Request, response);
                    }
                    catch (Exception e)
                    {
                        response.StatusCode = 500;
                        Console.Error.WriteLine(e);
                    }
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (m_Authorization != null && request.Headers["Authorization"] != m_Authorization)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"STOW-RS\"");
                return;
            }
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod != "POST" || !path.EndsWith("/studies"))
            {
                response.StatusCode = 404;
                return;
            }
            MediaTypeHeaderValue contentType = MediaTypeHeaderValue.Parse(request.ContentType);
            if (contentType.MediaType != "multipart/related" || Parameter(contentType, "type") != "application/dicom")
            {
                response.StatusCode = 415;
                return;
            }

            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string studiesUrl = "http://127.0.0.1:" + request.Url.Port + path;
            JArray referenced = new JArray(), failed = new JArray();
            foreach (byte[] part in Parts(body.ToArray(), Parameter(contentType, "boundary")))
                Store(part, studiesUrl, referenced, failed);

            JObject answer = new JObject();
            if (referenced.Count > 0)
                answer["00081199"] = Attribute("SQ", referenced);
            if (failed.Count > 0)
                answer["00081198"] = Attribute("SQ", failed);
            byte[] json = Encoding.UTF8.GetBytes(answer.ToString());
            response.StatusCode = failed.Count == 0 ? 200 : referenced.Count == 0 ? 409 : 202;
            response.ContentType = "application/dicom+json";
            response.OutputStream.Write(json, 0, json.Length);
        }

        private void Store(byte[] part, string studiesUrl, JArray referenced, JArray failed)
        {
            DicomDataset dataset = null;
            try
            {
                dataset = DicomFile.Open(new MemoryStream(part)).Dataset;
            }
            catch (Exception)
            {
            }
            string sopClass = dataset?.GetValueOrDefault<string>(DicomTag.SOPClassUID, 0, null);
            string sopInstance = dataset?.GetValueOrDefault<string>(DicomTag.SOPInstanceUID, 0, null);
            JObject item = new JObject { ["00081150"] = Attribute("UI", sopClass), ["00081155"] = Attribute("UI", sopInstance) };
            if (string.IsNullOrEmpty(sopClass) || string.IsNullOrEmpty(sopInstance))
            {
                // Every unreadable part fails with reason 0xC000 in this stub. A real STOW-RS
                // server can also give other reasons, such as 0xA700 when out of resources or
                // 0xA900 when the data set does not match its SOP class. It can also mark stored
                // instances with a warning reason in 00081196, which this stub never sets.
                item["00081197"] = Attribute("US", c_CannotUnderstand);
                failed.Add(item);
                return;
            }

            File.WriteAllBytes(Path.Combine(m_Folder, sopInstance + ".dcm"), part);
            item["00081190"] = Attribute("UR", studiesUrl + "/" + dataset.GetValueOrDefault(DicomTag.StudyInstanceUID, 0, "") + "/series/"
                + dataset.GetValueOrDefault(DicomTag.SeriesInstanceUID, 0, "") + "/instances/" + sopInstance);
            referenced.Add(item);
        }

        /// <summary>
        /// A DICOM JSON attribute; a null value gives an attribute without "Value".
        /// </summary>
        private static JObject Attribute(string vr, object value)
        {
            JObject attribute = new JObject { ["vr"] = vr };
            if (value != null)
                attribute["Value"] = value as JArray ?? new JArray(value);
            return attribute;
        }

        private static string Parameter(MediaTypeHeaderValue contentType, string name)
        {
            return contentType.Parameters.FirstOrDefault(p => p.Name == name)?.Value?.Trim('"');
        }

        /// <summary>
        /// The bodies of the parts between "--boundary" lines, up to the closing "--boundary--".
        /// </summary>
        private static IEnumerable<byte[]> Parts(byte[] body, string boundary)
        {
            byte[] data = Encoding.ASCII.GetBytes("\r\n").Concat(body).ToArray();
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int at = IndexOf(data, delimiter, 0);
            while (at >= 0 && at + delimiter.Length + 1 < data.Length && data[at + delimiter.Length] != '-')
            {
                int next = IndexOf(data, delimiter, at + delimiter.Length);
                int content = IndexOf(data, headerEnd, at + delimiter.Length) + headerEnd.Length;
                if (next < 0 || content < headerEnd.Length || content > next)
                    yield break;
                yield return data.Skip(content).Take(next - content).ToArray();
                at = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
