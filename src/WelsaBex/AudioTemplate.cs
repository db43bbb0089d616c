/*
 * Keeps a list of audio clips plus one standalone clip for a template, and stores them through the
 * base class's keyed store. SaveFields writes the list length followed by one entry per clip, and
 * ReadFields rebuilds the list from that stored count. PickClipFromList copies one list entry into
 * TempClip for other code to read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

using ZenbeRio;

namespace WelsaBex
{
    public class AudioTemplate : TemplateBase
    {
        [System.NonSerialized]
        public int ClipsNumber=0;
        [System.NonSerialized]
        public List<AudioClip> AllClips = new List<AudioClip>();

        [System.NonSerialized]
        public AudioClip SingleClip;

        [System.NonSerialized]
        public AudioClip TempClip;

        public override void ReadFields()
        {
            base.ReadFields();

            // If the stored count fails to parse, TryParse writes 0, so no clips are loaded.
            int.TryParse(GetSerializeVariable("ClipsNumber"), out this.ClipsNumber);

            if (AllClips == null)
            {
                AllClips = new List<AudioClip>();
            }

            AllClips.Clear();
            // The keys follow the save order: a count of 3 reads Clip0, Clip1 and Clip2.
            for (int i = 0; i < ClipsNumber; i++ )
            {
                AllClips.Add(GetSerializeAudioClip("Clip" + i));
            }

            this.SingleClip = GetSerializeAudioClip("SingleClip");

        }

        public override void SaveFields()
        {
            base.SaveFields();

            // The count is taken from the list itself, not from ClipsNumber, so clips added
            // directly to AllClips are still saved.
            AddSerializeVariable("ClipsNumber", this.AllClips.Count);
            for (int i = 0; i < AllClips.Count; i++)
            {
                AddSerializeAudioClip("Clip" + i, AllClips[i]);
            }

            AddSerializeAudioClip("SingleClip", this.SingleClip);
        }

        public override void ClearResources()
        {
            SingleClip = null; 
            AllClips.Clear();
            ClipsNumber = 0;
        }

        public void PickClipFromList(int index)
        {
            try
            {
                // An out-of-range index is caught and logged, and TempClip keeps its previous
                // value.
                TempClip = this.AllClips[index];
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
       
        }

    }
}
