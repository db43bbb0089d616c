using System;
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityTexture
{
        /// Temporary solution
        private static byte[] getTextureData(Texture texture)
        {
            var tex2d = texture as Texture2D;
            // Convert the texture pixel format to ARGB32, then call the EncodeToPNG method.
            Texture2D renderedT = new Texture2D(tex2d.width, tex2d.height);
            Color[] pix = tex2d.GetPixels();
            renderedT.SetPixels(pix);
            renderedT.Apply();
            byte[] png = renderedT.EncodeToPNG();
            // The redrawn copy is only needed for the encoding.
            Texture2D.DestroyImmediate(renderedT);
            return png;
        }

        private static string toBase64String(Texture texture)
        {
            return System.Convert.ToBase64String (getTextureData(texture));
        }

        public static Dictionary<string, object> toDict(Texture t, string path)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("type", "Texture");
            dict.Add ("name", t.name);
            dict.Add ("anisoLevel", t.anisoLevel);
            dict.Add ("wrapMode", t.wrapMode.ToString ());

            // A null path embeds the PNG as base64. Otherwise the PNG goes to a file under path
            // with a random three-character name, and that name is stored.
            if (path == null) {
                dict.Add ("data", toBase64String (t));
            } else {
                string fileName = Utils.RandomString (3);
                Utils.writeBytes (getTextureData (t), path, fileName);

                dict.Add ("data", fileName);
            }

            return dict;
        }

        public static Texture fromJson (Variant jso, string path, ResourcesManager resMgr)
        {
            // The 2x2 size is only a placeholder, because LoadImage replaces both the size and the
            // pixels from the PNG data.
            Texture2D tex = new Texture2D (2, 2);
            tex.name = (string)jso ["name"];
            tex.anisoLevel = (int)jso ["anisoLevel"];
            // Only "Clamp" is recognized, and any other saved wrap mode is loaded as Repeat.
            if ((string)jso["wrapMode"] == TextureWrapMode.Clamp.ToString()) {
                tex.wrapMode = TextureWrapMode.Clamp;
            } else {
                tex.wrapMode = TextureWrapMode.Repeat;
            }

            // The data value is always read as a file name under path, so only the file form from
            // toDict can be loaded here.
            byte[] rgb = Utils.readBytes (path, (string)jso ["data"]);
            tex.LoadImage (rgb);

            resMgr.addResrouce (tex);

            return tex;
        }
}
