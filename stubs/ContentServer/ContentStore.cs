// Stand-in for the app's web service: the content side. Reads the sample content under content/,
// turns each authored file reference into the file entry the app downloads and checks, and
// encodes scene and ie answers the way the app decodes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ContentServer
{
    public class ContentStore
    {
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private static readonly Regex s_IdPattern = new Regex("^[A-Za-z0-9_-]+$");

        private readonly string m_ContentDir;
        private readonly bool m_WrongHash;
        private readonly Dictionary<string, FileSums> m_SumCache = new Dictionary<string, FileSums>();

        private class FileSums
        {
            public long Length;
            public DateTime WriteTime;
            public string MD5;
            public string Hash;
        }

        public ContentStore(string contentDir, bool wrongHash)
        {
            m_ContentDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(contentDir));
            m_WrongHash = wrongHash;
        }

        public string ContentDir
        {
            get { return m_ContentDir; }
        }

        public static bool IsValidId(string id)
        {
            return !string.IsNullOrEmpty(id) && s_IdPattern.IsMatch(id);
        }

        /// <summary>
        /// Reads content/RELATIVEPATH as JSON, or null when the file is absent.
        /// </summary>
        public JsonNode LoadJson(string relativePath)
        {
            string path = Path.Combine(m_ContentDir, relativePath);
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonNode.Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// The dataset of one ie (content/ies/ID.json) with its file entries filled, or null.
        /// </summary>
        public JsonObject LoadIe(string ieId, string host)
        {
            if (!IsValidId(ieId))
            {
                return null;
            }
            JsonObject ie = LoadJson(Path.Combine("ies", ieId + ".json")) as JsonObject;
            if (ie == null)
            {
                return null;
            }
            FillFileEntries(ie, host);
            return ie;
        }

        /// <summary>
        /// Replaces, anywhere in the tree, each object holding "file" (a path under content/) with
        /// the file entry the app reads: type, uuid, id, fileName, size, md5, hash, url, timestamp.
        /// </summary>
        public void FillFileEntries(JsonNode node, string host)
        {
            JsonObject obj = node as JsonObject;
            if (obj != null)
            {
                foreach (string key in obj.Select(pair => pair.Key).ToList())
                {
                    JsonObject child = obj[key] as JsonObject;
                    if (child != null && child.ContainsKey("file"))
                    {
                        obj[key] = MakeFileEntry(child, host);
                    }
                    else if (obj[key] != null)
                    {
                        FillFileEntries(obj[key], host);
                    }
                }
                return;
            }

            JsonArray array = node as JsonArray;
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    JsonObject child = array[i] as JsonObject;
                    if (child != null && child.ContainsKey("file"))
                    {
                        array[i] = MakeFileEntry(child, host);
                    }
                    else if (array[i] != null)
                    {
                        FillFileEntries(array[i], host);
                    }
                }
            }
        }

        private JsonObject MakeFileEntry(JsonObject authored, string host)
        {
            string relative = authored["file"].GetValue<string>().Replace('\\', '/');
            string path = Path.GetFullPath(Path.Combine(m_ContentDir, relative));
            if (!path.StartsWith(m_ContentDir + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(path))
            {
                throw new FileNotFoundException("Content file not found: " + relative);
            }

            string url = "http://" + host + "/content/" + string.Join("/", relative.Split('/').Select(Uri.EscapeDataString));
            string timestamp = authored.ContainsKey("timestamp")
                ? authored["timestamp"].GetValue<string>()
                : new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds().ToString();
            return MakeFileEntry(
                Text(authored, "type"), Text(authored, "uuid"), Text(authored, "id"),
                authored.ContainsKey("fileName") ? Text(authored, "fileName") : Path.GetFileName(path),
                path, url, timestamp);
        }

        /// <summary>
        /// One file entry for a file on disk; size, md5 and hash come from its bytes.
        /// </summary>
        public JsonObject MakeFileEntry(string type, string uuid, string id, string fileName, string path, string url, string timestamp)
        {
            FileSums sums = GetSums(path);
            return new JsonObject
            {
                ["type"] = type,
                ["uuid"] = uuid,
                ["id"] = id,
                ["fileName"] = fileName,
                ["size"] = sums.Length.ToString(),
                ["md5"] = sums.MD5,
                ["hash"] = sums.Hash,
                ["url"] = url,
                ["timestamp"] = timestamp,
            };
        }

        private FileSums GetSums(string path)
        {
            FileInfo info = new FileInfo(path);
            lock (m_SumCache)
            {
                FileSums sums;
                if (m_SumCache.TryGetValue(path, out sums) && sums.Length == info.Length && sums.WriteTime == info.LastWriteTimeUtc)
                {
                    return sums;
                }

                byte[] data = File.ReadAllBytes(path);
                if (m_WrongHash)
                {
                    // CONTENT_WRONG_HASH=1: report the sums of other bytes, so every check fails.
                    data = data.Concat(new byte[] { 0x2a }).ToArray();
                }
                sums = new FileSums
                {
                    Length = info.Length,
                    WriteTime = info.LastWriteTimeUtc,
                    MD5 = MD5Hex(data),
                    Hash = QiniuHash(data),
                };
                m_SumCache[path] = sums;
                return sums;
            }
        }

        private static string Text(JsonObject obj, string key)
        {
            return obj.ContainsKey(key) && obj[key] != null ? obj[key].ToString() : string.Empty;
        }

        /// <summary>
        /// Lower-case hex MD5, as the app's MD5 check writes it.
        /// </summary>
        public static string MD5Hex(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        /// <summary>
        /// The Qiniu etag as the app's check computes it: SHA-1 of each 4 MB block; under one
        /// block, 0x16 then that SHA-1, else 0x96 then the SHA-1 of the joined block SHA-1s;
        /// URL-safe Base64.
        /// </summary>
        public static string QiniuHash(byte[] data)
        {
            const int blockSize = 1 << 22;
            List<byte> blockHashes = new List<byte>();
            for (int i = 0; i < data.Length; i += blockSize)
            {
                int length = Math.Min(blockSize, data.Length - i);
                blockHashes.AddRange(SHA1.HashData(new ReadOnlySpan<byte>(data, i, length)));
            }

            List<byte> result = new List<byte>();
            if (data.Length < blockSize)
            {
                result.Add(0x16);
                result.AddRange(blockHashes);
            }
            else
            {
                result.Add(0x96);
                result.AddRange(SHA1.HashData(blockHashes.ToArray()));
            }
            return Convert.ToBase64String(result.ToArray()).Replace('/', '_').Replace('+', '-');
        }

        /// <summary>
        /// Scene and ie answers travel bit-inverted (a zero key, four bytes at a time): the inverse
        /// of the app's decoder.
        /// </summary>
        public static byte[] EncodeNaiveBit(string json)
        {
            byte[] plain = Encoding.UTF8.GetBytes(json);
            byte[] key = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            byte[] encoded = new byte[plain.Length];
            for (int i = 0; i < plain.Length; i++)
            {
                encoded[i] = (byte)(~plain[i] ^ key[i % 4]);
            }
            return encoded;
        }
    }
}
