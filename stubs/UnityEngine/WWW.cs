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
    /// <summary>
    /// Only BelowNormal exists here; Unity's ThreadPriority also has Low, Normal and High.
    /// </summary>
    public enum ThreadPriority
    {
        BelowNormal = 1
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

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public override bool keepWaiting
        {
            get { return !m_IsDone; }
        }

        /// <summary>
        /// Stored and never read in this stub, so setting it changes nothing, unlike Unity.
        /// </summary>
        public ThreadPriority threadPriority { get; set; }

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
            get { return m_IsDone && m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes) : string.Empty; }
        }

        /// <summary>Decodes the downloaded bytes as a 16-bit PCM WAV file.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            // threeD and stream are ignored, unlike Unity, where stream lets a clip play while it
            // downloads. Here the clip is decoded once from the whole download and cached; an
            // unfinished or failed request gives null.
            if (!m_IsDone || m_Error != null || m_Bytes == null)
            {
                return null;
            }
            if (m_AudioClip == null)
            {
                m_AudioClip = Wav.Decode(ClipName(), m_Bytes);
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
            if (s == null)
            {
                return null;
            }
            if (s.Length == 0)
            {
                return string.Empty;
            }
            byte[] raw = Encoding.UTF8.GetBytes(s);
            byte[] escaped = WebUtility.UrlEncodeToBytes(raw, 0, raw.Length);
            return Encoding.ASCII.GetString(escaped);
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

        /// <summary>src's file URLs are "file://" followed by the plain absolute path.</summary>
        private void ReadFile()
        {
            string path = m_Url.Substring("file://".Length);
            if (!File.Exists(path))
            {
                m_Error = "Couldn't open file " + path;
                return;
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
                if (response.Content.Headers.ContentLength.HasValue)
                {
                    Interlocked.Exchange(ref m_ContentLength, response.Content.Headers.ContentLength.Value);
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

        // One client per proxy setting (http_proxy, else HTTP_PROXY), so a proxy set later in the process is
        // honoured. The native app stand-in downloads with it too.
        internal static HttpClient Client()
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
            string path = m_Url;
            int query = path.IndexOfAny(new char[] { '?', '#' });
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            return Path.GetFileNameWithoutExtension(path);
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
            m_Names.Add(fieldName);
            m_Values.Add(Encoding.UTF8.GetBytes(value ?? string.Empty));
            m_FileNames.Add(null);
            m_Types.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            m_ContainsFiles = true;
            m_Names.Add(fieldName);
            m_Values.Add(contents ?? new byte[0]);
            m_FileNames.Add(fileName ?? (fieldName + ".dat"));
            m_Types.Add("application/octet-stream");
        }

        /// <summary>
        /// Internal here, while Unity's WWWForm.headers is public; the stub's WWW constructor reads
        /// only Content-Type from it.
        /// </summary>
        internal Dictionary<string, string> headers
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

        /// <summary>
        /// Internal here, while Unity's WWWForm.data is public; each read builds the body anew from
        /// the stored fields.
        /// </summary>
        internal byte[] data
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
