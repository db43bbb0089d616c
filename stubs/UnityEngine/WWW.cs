// Stand-in for the Unity engine: WWW and WWWForm. Requests really go out through HttpClient (through the
// proxy named by the http_proxy environment variable, when set) on a background task; file:// URLs are read
// from disk. isDone turns true when the whole answer is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly object s_ClientLock = new object();
        private static HttpClient s_Client;
        private static string s_ClientProxy;

        private readonly string m_Url;
        private readonly byte[] m_PostData;
        private readonly string m_ContentType;
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();

        private volatile bool m_IsDone;
        private string m_Error;
        private byte[] m_Bytes;
        private long m_BytesDownloaded;
        private long m_ContentLength = -1;
        private long m_BytesUploaded;
        private string m_Charset;
        private Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
        private Texture2D m_Texture;
        private AudioClip m_AudioClip;

        public WWW(string url)
        {
            m_Url = url;
            Start();
        }

        public WWW(string url, WWWForm form)
        {
            m_Url = url;
            m_PostData = form.data;
            m_ContentType = form.headers["Content-Type"];
            Start();
        }

        public string url
        {
            get { return m_Url; }
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public override bool keepWaiting
        {
            get { return !m_IsDone; }
        }

        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        public float progress
        {
            get
            {
                if (m_IsDone)
                {
                    return 1f;
                }
                long length = Interlocked.Read(ref m_ContentLength);
                if (length <= 0)
                {
                    return 0f;
                }
                return Math.Min(1f, (float)Interlocked.Read(ref m_BytesDownloaded) / length);
            }
        }

        public float uploadProgress
        {
            get
            {
                if (m_IsDone || m_PostData == null || m_PostData.Length == 0)
                {
                    return m_IsDone ? 1f : 0f;
                }
                return Math.Min(1f, (float)Interlocked.Read(ref m_BytesUploaded) / m_PostData.Length);
            }
        }

        public int bytesDownloaded
        {
            get { return (int)Interlocked.Read(ref m_BytesDownloaded); }
        }

        /// <summary>Null on success; the failure (or the HTTP status line for status 400 and up) otherwise.</summary>
        public string error
        {
            get { return m_IsDone ? m_Error : null; }
        }

        public byte[] bytes
        {
            get { return m_IsDone && m_Bytes != null ? m_Bytes : new byte[0]; }
        }

        public string text
        {
            get
            {
                if (!m_IsDone || m_Bytes == null)
                {
                    return string.Empty;
                }
                return DecodeText(m_Bytes, m_Charset);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return m_IsDone ? m_ResponseHeaders : new Dictionary<string, string>(); }
        }

        public Texture2D texture
        {
            get
            {
                if (!m_IsDone)
                {
                    return null;
                }
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(bytes);
                }
                return m_Texture;
            }
        }

        public AudioClip audioClip
        {
            get { return GetAudioClip(true, false); }
        }

        public AudioClip GetAudioClip()
        {
            return GetAudioClip(true, false);
        }

        public AudioClip GetAudioClip(bool threeD)
        {
            return GetAudioClip(threeD, false);
        }

        /// <summary>Decodes the downloaded bytes as a 16-bit PCM WAV file.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            if (!m_IsDone || m_Error != null || m_Bytes == null)
            {
                return null;
            }
            if (m_AudioClip == null)
            {
                m_AudioClip = DecodeWav(m_Bytes, ClipName());
            }
            return m_AudioClip;
        }

        public void Dispose()
        {
            if (!m_IsDone)
            {
                m_Cancel.Cancel();
            }
        }

        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.Length == 0)
            {
                return string.Empty;
            }
            byte[] raw = e.GetBytes(s);
            byte[] escaped = WebUtility.UrlEncodeToBytes(raw, 0, raw.Length);
            return Encoding.ASCII.GetString(escaped);
        }

        public static string UnEscapeURL(string s)
        {
            return UnEscapeURL(s, Encoding.UTF8);
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            byte[] raw = Encoding.ASCII.GetBytes(s);
            byte[] unescaped = WebUtility.UrlDecodeToBytes(raw, 0, raw.Length);
            return e.GetString(unescaped);
        }

        private void Start()
        {
            CancellationToken token = m_Cancel.Token;
            Task.Run(() => Run(token));
        }

        private async Task Run(CancellationToken token)
        {
            try
            {
                if (m_Url != null && m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    ReadFile();
                }
                else
                {
                    await Fetch(token);
                }
            }
            catch (OperationCanceledException)
            {
                m_Error = "Request aborted";
            }
            catch (Exception ex)
            {
                Exception inner = ex;
                while (inner.InnerException != null)
                {
                    inner = inner.InnerException;
                }
                m_Error = inner == ex ? ex.Message : ex.Message + " " + inner.Message;
            }
            finally
            {
                m_IsDone = true;
            }
        }

        private void ReadFile()
        {
            string path = m_Url.Substring("file://".Length);
            if (path.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring("localhost".Length);
            }
            if (!File.Exists(path))
            {
                string unescaped = Uri.UnescapeDataString(path);
                if (File.Exists(unescaped))
                {
                    path = unescaped;
                }
                else
                {
                    m_Error = "Couldn't open file " + path;
                    return;
                }
            }
            byte[] data = File.ReadAllBytes(path);
            Interlocked.Exchange(ref m_ContentLength, data.Length);
            Interlocked.Exchange(ref m_BytesDownloaded, data.Length);
            m_Bytes = data;
        }

        private async Task Fetch(CancellationToken token)
        {
            HttpClient client = Client();
            HttpRequestMessage request;
            if (m_PostData != null)
            {
                request = new HttpRequestMessage(HttpMethod.Post, m_Url);
                request.Content = new UploadContent(this, m_PostData, m_ContentType);
            }
            else
            {
                request = new HttpRequestMessage(HttpMethod.Get, m_Url);
            }

            using (request)
            using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
            {
                string status = (int)response.StatusCode + " " + response.ReasonPhrase;
                m_ResponseHeaders["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + status;
                foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                {
                    m_ResponseHeaders[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                }
                foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                {
                    m_ResponseHeaders[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                }
                if (response.Content.Headers.ContentLength.HasValue)
                {
                    Interlocked.Exchange(ref m_ContentLength, response.Content.Headers.ContentLength.Value);
                }
                if (response.Content.Headers.ContentType != null)
                {
                    m_Charset = response.Content.Headers.ContentType.CharSet;
                }

                using (Stream body = await response.Content.ReadAsStreamAsync(token))
                using (MemoryStream received = new MemoryStream())
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        received.Write(buffer, 0, read);
                        Interlocked.Add(ref m_BytesDownloaded, read);
                    }
                    m_Bytes = received.ToArray();
                }

                if ((int)response.StatusCode >= 400)
                {
                    m_Error = status;
                }
            }
        }

        // One client per proxy setting, so a proxy set later in the process is honoured.
        private static HttpClient Client()
        {
            string proxy = Environment.GetEnvironmentVariable("http_proxy");
            if (string.IsNullOrEmpty(proxy))
            {
                proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
            }
            if (string.IsNullOrEmpty(proxy))
            {
                proxy = null;
            }
            lock (s_ClientLock)
            {
                if (s_Client == null || s_ClientProxy != proxy)
                {
                    HttpClientHandler handler = new HttpClientHandler();
                    if (proxy != null)
                    {
                        handler.Proxy = new WebProxy(proxy);
                        handler.UseProxy = true;
                    }
                    s_Client = new HttpClient(handler);
                    s_Client.Timeout = Timeout.InfiniteTimeSpan;
                    s_ClientProxy = proxy;
                }
                return s_Client;
            }
        }

        private string ClipName()
        {
            try
            {
                string path = m_Url;
                int query = path.IndexOfAny(new char[] { '?', '#' });
                if (query >= 0)
                {
                    path = path.Substring(0, query);
                }
                return Path.GetFileNameWithoutExtension(path);
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        private static string DecodeText(byte[] data, string charset)
        {
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                return Encoding.UTF8.GetString(data, 3, data.Length - 3);
            }
            Encoding encoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(charset))
            {
                try
                {
                    encoding = Encoding.GetEncoding(charset.Trim('"'));
                }
                catch (ArgumentException)
                {
                    encoding = Encoding.UTF8;
                }
            }
            return encoding.GetString(data);
        }

        private static AudioClip DecodeWav(byte[] data, string name)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
            {
                Debug.LogError("WWW: the data is not a WAV file: " + name);
                return null;
            }
            int channels = 0;
            int frequency = 0;
            int bitsPerSample = 0;
            int format = 0;
            int dataOffset = -1;
            int dataLength = 0;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                int start = pos + 8;
                if (size < 0 || size > data.Length - start)
                {
                    size = data.Length - start;
                }
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToUInt16(data, start);
                    channels = BitConverter.ToUInt16(data, start + 2);
                    frequency = BitConverter.ToInt32(data, start + 4);
                    bitsPerSample = BitConverter.ToUInt16(data, start + 14);
                    if (format == 0xFFFE && size >= 26)
                    {
                        // WAVE_FORMAT_EXTENSIBLE: the real format is the first word of the sub-format GUID.
                        format = BitConverter.ToUInt16(data, start + 24);
                    }
                }
                else if (id == "data")
                {
                    dataOffset = start;
                    dataLength = size;
                    break;
                }
                pos = start + size + (size & 1);
            }
            if (format != 1 || bitsPerSample != 16 || channels <= 0 || frequency <= 0 || dataOffset < 0)
            {
                Debug.LogError("WWW: only 16-bit PCM WAV files are decoded: " + name);
                return null;
            }
            int count = dataLength / 2;
            int frames = count / channels;
            if (frames <= 0)
            {
                Debug.LogError("WWW: the WAV file holds no samples: " + name);
                return null;
            }
            float[] samples = new float[frames * channels];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = BitConverter.ToInt16(data, dataOffset + i * 2) / 32768f;
            }
            AudioClip clip = AudioClip.Create(name, frames, channels, frequency, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>Request body that counts the bytes sent, for uploadProgress.</summary>
        private sealed class UploadContent : HttpContent
        {
            private readonly WWW m_Owner;
            private readonly byte[] m_Data;

            public UploadContent(WWW owner, byte[] data, string contentType)
            {
                m_Owner = owner;
                m_Data = data;
                if (!string.IsNullOrEmpty(contentType))
                {
                    Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                const int chunk = 16384;
                for (int offset = 0; offset < m_Data.Length; offset += chunk)
                {
                    int count = Math.Min(chunk, m_Data.Length - offset);
                    await stream.WriteAsync(m_Data, offset, count);
                    Interlocked.Add(ref m_Owner.m_BytesUploaded, count);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = m_Data.Length;
                return true;
            }
        }
    }

    /// <summary>
    /// Form fields for a POST: url-encoded while it holds only text fields, multipart/form-data once binary
    /// data is added.
    /// </summary>
    public class WWWForm
    {
        private readonly List<string> m_Names = new List<string>();
        private readonly List<byte[]> m_Values = new List<byte[]>();
        private readonly List<string> m_FileNames = new List<string>();
        private readonly List<string> m_Types = new List<string>();
        private readonly string m_Boundary;
        private bool m_ContainsFiles;

        public WWWForm()
        {
            m_Boundary = "----WWWFormBoundary" + Guid.NewGuid().ToString("N");
        }

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName);
            m_Values.Add(e.GetBytes(value ?? string.Empty));
            m_FileNames.Add(null);
            m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            AddBinaryData(fieldName, contents, null, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            AddBinaryData(fieldName, contents, fileName, null);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_ContainsFiles = true;
            m_Names.Add(fieldName);
            m_Values.Add(contents ?? new byte[0]);
            m_FileNames.Add(fileName ?? (fieldName + ".dat"));
            m_Types.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                if (m_ContainsFiles)
                {
                    result["Content-Type"] = "multipart/form-data; boundary=" + m_Boundary;
                }
                else
                {
                    result["Content-Type"] = "application/x-www-form-urlencoded";
                }
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream body = new MemoryStream();
                if (m_ContainsFiles)
                {
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        StringBuilder head = new StringBuilder();
                        head.Append("--").Append(m_Boundary).Append("\r\n");
                        head.Append("Content-Disposition: form-data; name=\"").Append(m_Names[i]).Append('"');
                        if (m_FileNames[i] != null)
                        {
                            head.Append("; filename=\"").Append(m_FileNames[i]).Append('"');
                        }
                        head.Append("\r\n");
                        head.Append("Content-Type: ").Append(m_Types[i]).Append("\r\n\r\n");
                        Write(body, Encoding.UTF8.GetBytes(head.ToString()));
                        Write(body, m_Values[i]);
                        Write(body, Encoding.ASCII.GetBytes("\r\n"));
                    }
                    Write(body, Encoding.ASCII.GetBytes("--" + m_Boundary + "--\r\n"));
                }
                else
                {
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        if (i > 0)
                        {
                            body.WriteByte((byte)'&');
                        }
                        Write(body, Encoding.ASCII.GetBytes(WWW.EscapeURL(m_Names[i])));
                        body.WriteByte((byte)'=');
                        byte[] escaped = WebUtility.UrlEncodeToBytes(m_Values[i], 0, m_Values[i].Length);
                        Write(body, escaped);
                    }
                }
                return body.ToArray();
            }
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
