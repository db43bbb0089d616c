/*
 * Maps the resource type names used in the config to ResourceType values and back. StringToType
 * compares the input case-insensitively with each enum member's name, also accepts "model" for
 * Model3D, and falls back to Unknown. TypeToString returns a fixed name for each type, with short
 * forms for the two dataset types when useOrigin is false. Every call in these files passes true,
 * and each name written that way lowercases to the matching enum name, so a type written and
 * parsed again comes back unchanged. The short forms lowercase to no enum name, so they parse back
 * as Unknown.
 */
using System;

namespace DraveRix {
    public class ResourceTypeHelper
    {
        public ResourceTypeHelper()
        {

        }

        /// <summary>
        /// For example "VIDEO" and "video" both give Video, and "Model" gives Model3D. A null input
        /// throws NullReferenceException at the first ToLower.
        /// </summary>
        public static ResourceType StringToType(string type)
        {
            if (ResourceType.DataSet.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.DataSet;
            }
            if (ResourceType.MetaioDataSet.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.MetaioDataSet;
            }
            if (ResourceType.EasyARDataSet.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.EasyARDataSet;
            }
            if (ResourceType.Video.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.Video;
            }
            if (ResourceType.Model3D.ToString().ToLower() == type.ToLower() ||
                type.ToLower() == "model")
            {
                return ResourceType.Model3D;
            }
            if (ResourceType.AssetBundle.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.AssetBundle;
            }
            if (ResourceType.Image.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.Image;
            }
            if (ResourceType.Audio.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.Audio;
            }
            if (ResourceType.Text.ToString().ToLower() == type.ToLower())
            {
                return ResourceType.Text;
            }
            if (ResourceType.Button.ToString().ToLower() == type.ToLower()) {
                return ResourceType.Button;
            }
            // Reached for "unknown", for the short dataset forms and for any unlisted name.
            return ResourceType.Unknown;
        }

        /// <summary>
        /// useOrigin defaults to true; with true, each returned name lowercases to its enum
        /// member's name, which is what lets StringToType read it back.
        /// </summary>
        public static string TypeToString(ResourceType type, bool useOrigin = true)
        {
            switch (type)
            {
                case ResourceType.DataSet:
                    return "dataset";
                case ResourceType.MetaioDataSet:
                    if (useOrigin)
                    {
                        return "metaioDataset";
                    }
                    else
                    {
                        return "MDataset";
                    }
                case ResourceType.EasyARDataSet:
                    if (useOrigin)
                    {
                        return "easyarDataset";
                    }
                    else
                    {
                        return "EDataset";
                    }
                case ResourceType.Video:
                    return "video";
                case ResourceType.Model3D:
                    return "model3d";
                case ResourceType.AssetBundle:
                    return "assetBundle";
                case ResourceType.Image:
                    return "image";
                case ResourceType.Audio:
                    return "audio";
                case ResourceType.Unknown:
                    return "unknown";
                case ResourceType.Text:
                    return "text";
                case ResourceType.Button:
                    return "button";
                default:
                    // Covers any enum value that has no case above.
                    return "unknown";
            }
        }
    }
}
