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
                string storedName = fileId + "-" + fileName;
                string path = Path.Combine(m_UploadDir, storedName);
                File.WriteAllBytes(path, data);

                string timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                JsonObject entry = m_Content.MakeFileEntry("video", Guid.NewGuid().ToString(), fileId, fileName, path,
                    "http://" + host + "/uploads/" + Uri.EscapeDataString(storedName), timestamp);
                JsonObject group = new JsonObject
                {
                    ["type"] = "video",
                    ["id"] = groupId,
                    ["uuid"] = Guid.NewGuid().ToString(),
                    ["name"] = fileName,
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
                if (!m_Groups.TryGetValue(groupId, out group) || group["uuid"].ToString() != groupUuid)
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
                if (m_Widgets.TryGetValue(id, out widget))
                {
                    return widget;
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
        /// Sets the fields the editor sends (it sends them all). False when the widget or a new
        /// resource group is unknown.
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
                string groupId = form["resourceGroupId"];
                JsonObject group = null;
                if (groupId != widget["resourceGroup"]["id"].ToString() && !m_Groups.TryGetValue(groupId, out group))
                {
                    return false;
                }

                foreach (string key in new[] { "name", "priority", "autoScale", "autoPlay", "loopCount" })
                {
                    widget[key] = form[key];
                }
                widget["position"] = new JsonArray(form["positionX"], form["positionY"], form["positionZ"]);
                widget["scale"] = new JsonArray(form["scaleX"], form["scaleY"], form["scaleZ"]);
                widget["rotation"] = new JsonArray(form["rotationX"], form["rotationY"], form["rotationZ"]);
                widget["fullScreenInfo"]["enable"] = form["fullScreenEnable"];
                widget["fullScreenInfo"]["delay"] = form["fullScreenDelay"];
                if (group != null)
                {
                    widget["resourceGroup"] = group.DeepClone();
                }
                return true;
            }
        }

        private string NextId()
        {
            return (m_NextId++).ToString();
        }
    }
}
