/*
 * A template behaviour that reports itself ready at once and supplies no resources. Every text,
 * audio, image and video getter returns null, so callers must handle a null dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using ZenbeRio;

namespace WelsaBex
{
    //文本，视频，音频，图片的Behavior
    public class DummyTemplateResources : AbstractTemplateBehaviour
    {
        public override bool IsReady()
        {
            return true;
        }

        public override Dictionary<string, List<string>> GetTextResources()
        {
            return null;
        }

        public override Dictionary<string, List<AudioClip>> GetAudioResources()
        {
            return null;
        }

        public override Dictionary<string, List<Texture2D>> GetImageResources()
        {
            return null;
        }

        public override Dictionary<string, List<string>> GetVideoResources()
        {
            return null;
        }
    }
}
