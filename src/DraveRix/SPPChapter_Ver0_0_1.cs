/*
 * A chapter groups nodes that are placed relative to one marker, and converts to and from MiniJSON
 * dictionaries. The static Parse reads the required name, the optional marker size and scale, and
 * each node through SPPNode_Ver0_0_1.Parse, which picks the node class from its type. The marker
 * fields start at -1 to mean "no marker", and ToDict writes the marker only when all three are
 * positive, so a chapter read without a marker is written without one.
 */
using System.Collections.Generic;
using System.Globalization;
using DraveRix.MiniJSON;
using UnityEngine;

namespace DraveRix {
    public class SPPChapter_Ver0_0_1
    {
        //章节名称
        public string Name;
        //章节标记宽度（厘米）
        public float MarkerWidth = -1;
        //章节标记高度（厘米）
        public float MarkerHeight = -1;
        //章节标记等比缩放系数
        public float MarkerScale = -1;
        //节点组
        public List<SPPNode_Ver0_0_1> Nodes = new List<SPPNode_Ver0_0_1>();

        public SPPChapter_Ver0_0_1()
        {

        }
        public static SPPChapter_Ver0_0_1 Parse(Dictionary<string, object> dict)
        {
            SPPChapter_Ver0_0_1 chapter = new SPPChapter_Ver0_0_1();
            chapter.Name = dict["name"] as string;
            // When the marker is present, width, height and scale are all required strings; a
            // missing one throws KeyNotFoundException.
            if (dict.ContainsKey("marker"))
            {
                Dictionary<string, object> markerDict = dict["marker"] as Dictionary<string, object>;
                // The marker values are strings with dot decimals, parsed the same on any device
                // locale; ToDict writes them the same way.
                chapter.MarkerWidth = float.Parse(markerDict["width"] as string, CultureInfo.InvariantCulture);
                chapter.MarkerHeight = float.Parse(markerDict["height"] as string, CultureInfo.InvariantCulture);
                chapter.MarkerScale = float.Parse(markerDict["scale"] as string, CultureInfo.InvariantCulture);

            }
            if (dict.ContainsKey("nodes"))
            {
                // Nodes keep their config order, and each entry is parsed recursively together
                // with its subnodes.
                List<object> nodesList = dict["nodes"] as List<object>;
                foreach (object nodeDict in nodesList)
                {
                    chapter.Nodes.Add(SPPNode_Ver0_0_1.Parse(nodeDict as Dictionary<string, object>));
                }
            }
            return chapter;
        }

        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("name", Name);
            // For example, width 10, height 5 and scale 0 drop the marker entirely, so a later
            // Parse sets all three back to -1.
            if (MarkerWidth > 0 && MarkerHeight > 0 && MarkerScale > 0)
            {
                Dictionary<string, object> markerDict = new Dictionary<string, object>();
                markerDict.Add("width", MarkerWidth.ToString(CultureInfo.InvariantCulture));
                markerDict.Add("height", MarkerHeight.ToString(CultureInfo.InvariantCulture));
                markerDict.Add("scale", MarkerScale.ToString(CultureInfo.InvariantCulture));
                dict.Add("marker", markerDict);
            }
            List<object> nodeDicts = new List<object>();
            foreach (SPPNode_Ver0_0_1 node in this.Nodes)
            {
                nodeDicts.Add(node.ToDict());
            }
            // Always written, as an empty list when the chapter has no nodes.
            dict.Add("nodes", nodeDicts);
            return dict;
        }
    }
}
