/*
 * Holds the video entries of one template: a list for the multi-resource case and one single
 * string. They are persisted as VideosNumber, AllVideo0 to AllVideo(n-1), and SingleVideo.
 * TempVideo holds the entry picked at runtime.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelsaBex{
	public class VideoTemplate : TemplateBase {

		//配置工具中设置的资源信息
		[NonSerialized]
		public int VideosNumber;
		[NonSerialized]
		public List<string> AllVideos = new List<string>();
		[NonSerialized]
		public string SingleVideo;

		//动态修改的数据
		[NonSerialized]
		public string TempVideo;
		
		public override void ReadFields ()
		{
			base.ReadFields ();
			// A missing or bad count reads as 0, leaving the list empty.
			int.TryParse(GetSerializeVariable("VideosNumber"),out VideosNumber);
			if(AllVideos==null){
				AllVideos = new List<string>();
			}
			AllVideos.Clear();
			for (int i = 0; i < VideosNumber; i++) {
				AllVideos.Add(GetSerializeVariable("AllVideo"+i));
			}
			SingleVideo = GetSerializeVariable("SingleVideo");
		}
		
		public override void SaveFields ()
		{
			base.SaveFields ();
			// The count is taken from the list itself, not from VideosNumber.
			AddSerializeVariable("VideosNumber",AllVideos.Count);
			for (int i = 0; i < AllVideos.Count; i++) {
				AddSerializeVariable("AllVideo"+i,AllVideos[i]);
			}
			AddSerializeVariable("SingleVideo",SingleVideo);
		}
		
		public override void ClearResources ()
		{
			SingleVideo = null;
			AllVideos.Clear();
			VideosNumber = 0;
		}
		//动态设置资源播放
		public void PickVideoFromList(int index){
			// An out-of-range index is logged and TempVideo keeps its previous value.
			try{
				TempVideo = AllVideos[index];
			}catch(Exception e){
				Debug.LogError(e.ToString());
			}
		}
	}
}
