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

namespace ContentServer
{
    public class ContentStore
    {
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        private readonly string m_ContentDir;
        private readonly bool m_WrongHash;

        public ContentStore(string contentDir, bool wrongHash)
        {
            m_ContentDir = contentDir;
            m_WrongHash = wrongHash;
        }

        public string ContentDir
        {
            get { return m_ContentDir; }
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
            string relative = authored["file"].ToString();
            string path = Path.Combine(m_ContentDir, relative);
            return MakeFileEntry(
                authored["type"].ToString(), authored["uuid"].ToString(), authored["id"].ToString(),
                authored.ContainsKey("fileName") ? authored["fileName"].ToString() : Path.GetFileName(path),
                path, "http://" + host + "/content/" + relative, authored["timestamp"].ToString());
        }

        /// <summary>
        /// One file entry for a file on disk; size, md5 and hash come from its bytes.
        /// </summary>
        public JsonObject MakeFileEntry(string type, string uuid, string id, string fileName, string path, string url, string timestamp)
        {
            byte[] data = File.ReadAllBytes(path);
            long size = data.Length;
            if (m_WrongHash)
            {
                // CONTENT_WRONG_HASH=1: report the sums of other bytes, so every check fails.
                data = data.Concat(new byte[] { 0x2a }).ToArray();
            }
            return new JsonObject
            {
                ["type"] = type,
                ["uuid"] = uuid,
                ["id"] = id,
                ["fileName"] = fileName,
                ["size"] = size.ToString(),
                ["md5"] = MD5Hex(data),
                ["hash"] = QiniuHash(data),
                ["url"] = url,
                ["timestamp"] = timestamp,
            };
        }

        /// <summary>
        /// Lower-case hex MD5, as the app's MD5 check writes it.
        /// </summary>
        public static string MD5Hex(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        /// <summary>
        /// The Qiniu etag as the app's check computes it: SHA-1 of each 4 MB block; up to one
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
            if (data.Length <= blockSize)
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
        /// Scene and ie answers travel bit-inverted: the inverse of the app's decoder.
        /// </summary>
        public static byte[] EncodeNaiveBit(string json)
        {
            byte[] encoded = Encoding.UTF8.GetBytes(json);
            for (int i = 0; i < encoded.Length; i++)
            {
                encoded[i] = (byte)~encoded[i];
            }
            return encoded;
        }
    }
}
