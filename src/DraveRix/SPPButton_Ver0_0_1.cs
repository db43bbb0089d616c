using System.Collections.Generic;

namespace DraveRix
{
    /// <summary>
    /// Button node: a background image that takes the clicks and a text on it. "subType" holds the
    /// integer value of BtnSubtype; "url" and "tel" are read when present; "background" (an image
    /// node) and "text" (a text node) are required.
    /// </summary>
    public class SPPButton_Ver0_0_1 : SPPNode_Ver0_0_1
    {
        public enum BtnSubtype
        {
            Unknown = 0,
            NormalButton = 1,
            UrlButton = 2,
            TelButton = 3,
        }

        public BtnSubtype SubType;
        public string URL;
        public string Tel;
        public SPPImage_Ver0_0_1 Background;
        public SPPText_Ver0_0_1 Text;

        protected override void ParseWithType(Dictionary<string, object> dict)
        {
            SubType = (BtnSubtype)int.Parse(dict["subType"] as string);
            URL = dict.ContainsKey("url") ? dict["url"] as string : null;
            Tel = dict.ContainsKey("tel") ? dict["tel"] as string : null;
            Background = SPPNode_Ver0_0_1.Parse(dict["background"] as Dictionary<string, object>) as SPPImage_Ver0_0_1;
            Text = SPPNode_Ver0_0_1.Parse(dict["text"] as Dictionary<string, object>) as SPPText_Ver0_0_1;
        }

        public override Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = base.ToDict();
            dict.Add("subType", ((int)SubType).ToString());
            if (URL != null)
            {
                dict.Add("url", URL);
            }
            if (Tel != null)
            {
                dict.Add("tel", Tel);
            }
            dict.Add("background", Background.ToDict());
            dict.Add("text", Text.ToDict());
            return dict;
        }
    }
}
