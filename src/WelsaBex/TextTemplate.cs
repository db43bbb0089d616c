/*
 * Holds the text resources of one template: a list for the multi-resource case and one single
 * string. They are persisted as TextsNumber, Text0 to Text(n-1), and SingleText. TempText holds
 * the entry picked at runtime.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace WelsaBex{
	public class TextTemplate : TemplateBase {

		//配置工具中设置的资源信息
		[NonSerialized]
		public int TextsNumber;
		[NonSerialized]
		public List<string> AllTexts = new List<string>();
		[NonSerialized]
		public string SingleText;

		//动态修改的数据
		[NonSerialized]
		public string TempText;
		
		public override void ReadFields ()
		{
			base.ReadFields ();
			// A missing or bad count reads as 0, leaving the list empty.
			int.TryParse(GetSerializeVariable("TextsNumber"),out TextsNumber);
			if(AllTexts==null){
				AllTexts = new List<string>();
			}
			AllTexts.Clear();
			for (int i = 0; i < TextsNumber; i++) {
				AllTexts.Add(GetSerializeVariable("Text"+i));
			}
			SingleText = GetSerializeVariable("SingleText");
		}
		
		public override void SaveFields ()
		{
			base.SaveFields ();
			// The count is taken from the list itself, not from TextsNumber.
			AddSerializeVariable("TextsNumber",AllTexts.Count);
			for (int i = 0; i < AllTexts.Count; i++) {
				AddSerializeVariable("Text"+i,AllTexts[i]);
			}
			AddSerializeVariable("SingleText",SingleText);
		}
		
		public override void ClearResources ()
		{
			SingleText = null;
			AllTexts.Clear();
			TextsNumber = 0;
		}
		//动态设置资源播放
		public void PickTextFromList(int index){
			// An out-of-range index is logged and TempText keeps its previous value.
			try{
				TempText = AllTexts[index];
			}catch(Exception e){
				Debug.LogError(e.ToString());
			}
		}
	}
}
