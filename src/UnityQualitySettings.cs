/*
 * Saves the global QualitySettings.blendWeights as its enum name and sets it back on import, so
 * loading a model changes blending for all skinned rendering in the app.
 */
using System.Collections.Generic;

using UnityEngine;

using TinyJSON;

public class UnityQualitySettings
{
        private static BlendWeights[] BLEND_WEIGHTS = { BlendWeights.FourBones, BlendWeights.OneBone };

        public static Dictionary<string, object> toDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object> ();
            dict.Add ("blendWeights", QualitySettings.blendWeights.ToString());

            return dict;
        }

        private static BlendWeights blendWeightsFromString(string bw)
        {
            foreach (BlendWeights t in BLEND_WEIGHTS) {
                if (bw == t.ToString()) {
                    return t;
                }
            }
            // Only FourBones and OneBone are matched, and any other string, "TwoBones" included,
            // falls back to TwoBones.
            return BlendWeights.TwoBones;
        }

        public static void fromJson(Variant jso)
        {
            QualitySettings.blendWeights = blendWeightsFromString((string)jso ["blendWeights"]);
        }
}
