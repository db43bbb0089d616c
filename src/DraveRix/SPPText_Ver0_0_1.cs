/*
 * Text node that adds its text, color and size to the base node's dictionary form, storing color
 * as a string through Utils and size as an integer string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DraveRix
{
    public class SPPText_Ver0_0_1 : SPPNode_Ver0_0_1 
    {
        public string Text;
        public Color Color;
        public int Size;
       
        protected override void ParseWithType(Dictionary<string, object> dict)
        {
			Text = dict["text"] as string;
			Color = Utils.StringToColor(dict["color"] as string);
			// int.Parse uses the current culture and rejects decimals, so "12.0" throws, unlike
			// the float-then-truncate fields elsewhere.
			Size = int.Parse(dict["size"] as string);
        }

        public override Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> retDict = base.ToDict();
            retDict.Add("text", Text);
            retDict.Add("color", Utils.ColorToString(Color));
            retDict.Add("size", Size.ToString());
            return retDict;
        }
    }
}
