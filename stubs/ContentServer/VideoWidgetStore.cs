// Stand-in for the app's web service: the video widget side (upload a video, create, update and
// query a widget). Widgets from content/videowidgets/ID.json and those made while the server
// runs are kept in memory; uploaded videos are written to the upload folder and served from
// /uploads/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace ContentServer
{
    public class VideoWidgetStore
    {
        private readonly ContentStore m_Content;
        private readonly string m_UploadDir;
        private readonly Dictionary<string, JsonObject> m_Widgets = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> m_Groups = new Dictionary<string, JsonObject>();
        private readonly object m_Lock = new object();
        private int m_NextId = 5001;

        public VideoWidgetStore(ContentStore content, string uploadDir)
        {
            m_Content = content;
            m_UploadDir = uploadDir;
        }

        /// <summary>
        /// Keeps an uploaded video and returns its new resource group (the video under KEY).
        /// </summary>
        public JsonObject Upload(string fileName, byte[] data, string key, string host)
        {
            lock (m_Lock)
            {
                string groupId = NextId();
                string resourceId = NextId();
                string fileId = NextId();
                string safeName = string.Concat(Path.GetFileName(fileName).Split(Path.GetInvalidFileNameChars()));
                if (string.IsNullOrEmpty(safeName))
                {
                    safeName = "video";
                }
                string storedName = fileId + "-" + safeName;
                string path = Path.Combine(m_UploadDir, storedName);
                File.WriteAllBytes(path, data);

                string timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                JsonObject entry = m_Content.MakeFileEntry("video", Guid.NewGuid().ToString(), fileId, safeName, path,
                    "http://" + host + "/uploads/" + Uri.EscapeDataString(storedName), timestamp);
                JsonObject group = new JsonObject
                {
                    ["type"] = "video",
                    ["id"] = groupId,
                    ["uuid"] = Guid.NewGuid().ToString(),
                    ["name"] = safeName,
                    ["timestamp"] = timestamp,
                    ["resources"] = new JsonObject
                    {
                        [key] = new JsonObject
                        {
                            ["type"] = "video",
                            ["id"] = resourceId,
                            ["timestamp"] = timestamp,
                            ["files"] = new JsonArray(entry),
                        },
                    },
                };
                m_Groups[groupId] = group;
                return group;
            }
        }

        /// <summary>
        /// A new widget showing an uploaded resource group, or null when the group is unknown.
        /// </summary>
        public JsonObject Create(string groupId, string groupUuid)
        {
            lock (m_Lock)
            {
                JsonObject group;
                if (groupId == null || !m_Groups.TryGetValue(groupId, out group) || (!string.IsNullOrEmpty(groupUuid) && group["uuid"].ToString() != groupUuid))
                {
                    return null;
                }

                string id = NextId();
                JsonObject widget = new JsonObject
                {
                    ["type"] = "video",
                    ["id"] = id,
                    ["uuid"] = Guid.NewGuid().ToString(),
                    ["name"] = "video widget " + id,
                    ["priority"] = "10000",
                    ["position"] = new JsonArray("0", "0", "0"),
                    ["rotation"] = new JsonArray("0", "0", "0"),
                    ["scale"] = new JsonArray("1", "1", "1"),
                    ["autoScale"] = "0",
                    ["autoPlay"] = "1",
                    ["loopCount"] = "1",
                    ["fullScreenInfo"] = new JsonObject { ["enable"] = "0", ["delay"] = "120" },
                    ["transparentInfo"] = new JsonObject { ["type"] = "0" },
                    ["resourceGroup"] = group.DeepClone(),
                };
                m_Widgets[id] = widget;
                return widget;
            }
        }

        /// <summary>
        /// The widget with that id, from memory or content/videowidgets/ID.json; null if none.
        /// </summary>
        public JsonObject Get(string id, string host)
        {
            lock (m_Lock)
            {
                JsonObject widget;
                if (id != null && m_Widgets.TryGetValue(id, out widget))
                {
                    return widget;
                }
                if (!ContentStore.IsValidId(id))
                {
                    return null;
                }

                widget = m_Content.LoadJson(Path.Combine("videowidgets", id + ".json")) as JsonObject;
                if (widget == null)
                {
                    return null;
                }
                m_Content.FillFileEntries(widget, host);
                m_Widgets[id] = widget;
                return widget;
            }
        }

        /// <summary>
        /// Sets the fields the editor sends; fields absent from the form stay as they were.
        /// False when the widget or the named resource group is unknown.
        /// </summary>
        public bool Update(string id, IDictionary<string, string> form, string host)
        {
            JsonObject widget = Get(id, host);
            if (widget == null)
            {
                return false;
            }

            lock (m_Lock)
            {
                string groupId;
                JsonObject group = null;
                if (form.TryGetValue("resourceGroupId", out groupId) && !string.IsNullOrEmpty(groupId)
                    && groupId != (widget["resourceGroup"] as JsonObject)?["id"]?.ToString())
                {
                    if (!m_Groups.TryGetValue(groupId, out group))
                    {
                        return false;
                    }
                }

                foreach (string key in new[] { "name", "priority", "autoScale", "autoPlay", "loopCount" })
                {
                    string value;
                    if (form.TryGetValue(key, out value))
                    {
                        widget[key] = value;
                    }
                }
                SetVector(widget, "position", form, "positionX", "positionY", "positionZ");
                SetVector(widget, "scale", form, "scaleX", "scaleY", "scaleZ");
                if (SetVector(widget, "rotation", form, "rotationX", "rotationY", "rotationZ"))
                {
                    // Euler angles now say the rotation; a stored quaternion would take precedence.
                    widget.Remove("quaternion");
                }

                JsonObject fullScreen = widget["fullScreenInfo"] as JsonObject;
                if (fullScreen == null)
                {
                    fullScreen = new JsonObject { ["enable"] = "0", ["delay"] = "120" };
                    widget["fullScreenInfo"] = fullScreen;
                }
                string text;
                if (form.TryGetValue("fullScreenEnable", out text))
                {
                    fullScreen["enable"] = text;
                }
                if (form.TryGetValue("fullScreenDelay", out text))
                {
                    fullScreen["delay"] = text;
                }

                if (group != null)
                {
                    widget["resourceGroup"] = group.DeepClone();
                }
                return true;
            }
        }

        private static bool SetVector(JsonObject widget, string key, IDictionary<string, string> form, string x, string y, string z)
        {
            string vx, vy, vz;
            if (!form.TryGetValue(x, out vx) || !form.TryGetValue(y, out vy) || !form.TryGetValue(z, out vz))
            {
                return false;
            }
            widget[key] = new JsonArray(vx, vy, vz);
            return true;
        }

        private string NextId()
        {
            while (m_Widgets.ContainsKey(m_NextId.ToString()) || m_Groups.ContainsKey(m_NextId.ToString())
                || File.Exists(Path.Combine(m_Content.ContentDir, "videowidgets", m_NextId + ".json")))
            {
                m_NextId++;
            }
            return (m_NextId++).ToString();
        }
    }
}
