/*
 * Holds a list of textures and one standalone texture for an image template, and stores them in
 * the base class's keyed store using a count-then-entries layout. The pick methods turn a stored
 * texture into TempTexture, or into a full-size, centre-pivoted TempSprite, and they catch and log
 * any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace WelsaBex
{
    public class ImageTemplate : TemplateBase
    {
        [System.NonSerialized]
        public int TexturesNumber=0;
        [System.NonSerialized]
        public List<Texture2D> AllTextures = new List<Texture2D>();
        [System.NonSerialized]
        public Texture SingleTexture;


        [System.NonSerialized]
        public Texture TempTexture;
        [System.NonSerialized]
        public Sprite TempSprite;

        public override void ReadFields()
        {
            base.ReadFields();

            // If the count fails to parse, TryParse writes 0 and the list ends up empty.
            int.TryParse(GetSerializeVariable("TexturesNumber"), out this.TexturesNumber);

            if (AllTextures == null)
            {
                AllTextures = new List<Texture2D>();
            }

            AllTextures.Clear();
            // A count of 2 reads the keys Tex0 and Tex1, which matches SaveFields.
            for (int i = 0; i < TexturesNumber; i++ )
            {
                AllTextures.Add(GetSerializeTexture2D("Tex" + i));
            }

            this.SingleTexture = GetSerializeTexture2D("SingleTexture");



        }

        public override void SaveFields()
        {
            base.SaveFields();

            AddSerializeVariable("TexturesNumber", this.AllTextures.Count);
            for (int i = 0; i < AllTextures.Count; i++)
            {
                AddSerializeTexture2D("Tex" + i, AllTextures[i]);
            }

            // SingleTexture is typed as Texture, so a texture that is not a Texture2D is passed on
            // as null by the as-cast.
            AddSerializeTexture2D("SingleTexture", this.SingleTexture as Texture2D);
        }

        public override void ClearResources()
        {
            this.SingleTexture = null;
            this.AllTextures.Clear();
            this.TexturesNumber = 0;

        }

        public void PickTextureFromList(int index)
        {
            try
            {
                // A bad index is caught and logged, and TempTexture keeps its old value.
                TempTexture = this.AllTextures[index];
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }

        }

        public void PickSingleSprite()
        {
            try
            {
                // The rect covers the whole texture (a 256 by 128 texture gives
                // Rect(0,0,256,128)), and the (0.5,0.5) pivot is its centre. A null or
                // non-Texture2D SingleTexture throws here, and the exception is logged at normal
                // level rather than as an error.
                TempSprite = Sprite.Create((Texture2D)this.SingleTexture, new Rect(0, 0, this.SingleTexture.width, this.SingleTexture.height), new Vector2(0.5f, 0.5f));


            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
        }

        public void PickSpriteFromList(int index)
        {
            try
            {
                // Builds the same full-size, centred sprite from a list entry; a bad index is
                // logged as an error and TempSprite stays unchanged.
                TempSprite = Sprite.Create(AllTextures[index], new Rect(0, 0, AllTextures[index].width, AllTextures[index].height), new Vector2(0.5f, 0.5f));


            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

    
    }
}
