/*
 * Makes a built button node act on a click of its background image. Init stores the button's
 * subtype, URL and phone number, subscribes ButtonClick to the background's MouseClick and gives
 * the background a BoxCollider so Unity delivers mouse events to it. ButtonClick then opens the
 * URL in the in-app browser or dials the number, depending on the subtype.
 */
using System;
using UnityEngine;
using System.Collections;
using DraveRix;

namespace DraveRix
{
    /// <summary>
    /// Veldetor button behaviour.
    /// </summary>
    public class SPPButtonBehaviour : SPPNodeBehaviour
    {
        private SPPButton_Ver0_0_1.BtnSubtype subtype;
        private string url;
        private string tel;

        public IEnumerator Init(SPPButton_Ver0_0_1 sppButton, SPPImageBehaviour backgroundNode, SPPTextBehaviour textNode)
        {
            if (isPreparing)
            {
                yield break;
            }
            isPreparing = true;
            subtype = sppButton.SubType;
            url = sppButton.URL;
            tel = sppButton.Tel;
            backgroundNode.MouseClick += ButtonClick;
            backgroundNode.gameObject.AddComponent<BoxCollider>();
            isInitSuccessed = true;
            isPreparing = false;
        }

        private void ButtonClick(object sender, EventArgs args)
        {
            switch (subtype)
            {
                case SPPButton_Ver0_0_1.BtnSubtype.Unknown:
                    break;
                // Unknown and normal buttons do nothing on click.
                case SPPButton_Ver0_0_1.BtnSubtype.NormalButton:
                    break;
                case SPPButton_Ver0_0_1.BtnSubtype.UrlButton:
                    NativeUIPlugin.OpenInAppBrowser(url);
                    break;
                case SPPButton_Ver0_0_1.BtnSubtype.TelButton:
                    NativeUIPlugin.DialPhoneNumber(tel);
                    break;
                default:
                    break;
            }
        }
    }
}
