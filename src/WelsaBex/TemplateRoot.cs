/*
 * Manages a tree of TemplateBase components, each keyed by a generated id, and fills them with
 * resources from an instantiated TemplateResources prefab. Start clones the prefab under this
 * object and finds its AbstractTemplateBehaviour. PrepareResources then waits for that behaviour
 * and hands each component its texts, images, clips or videos by id. IsReady turns true once this
 * has finished. The id map is persisted as a count plus numbered name/component pairs, and
 * UserLogin fetches a user id from a login service.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZenbeRio;
using DraveRix.MiniJSON;

namespace WelsaBex{
	public class TemplateRoot : VeldeTorSerializeBaseV2
	{
		[NonSerialized]
		public TemplateBase[] Templates;
		/// <summary>
		/// Its enumeration order decides the numbered save keys, so ids and components stay paired
		/// by index.
		/// </summary>
		[NonSerialized]
		public Dictionary<string, TemplateBase> AllComs = new Dictionary<string, TemplateBase>();
		[NonSerialized]
		public int AllComsNumber;
		[NonSerialized]
		public string ConfigFilePath;
		//上传时需先登录，使用username,password登录
		[NonSerialized]
		public string UserName;
		[NonSerialized]
		public string Password;
		[NonSerialized]
		public string UserId;
		[NonSerialized]
		public bool IsUploading;
		[NonSerialized]
		public List<TemplateUploadInfo> TemplateFileUploadList = new List<TemplateUploadInfo>();
		[NonSerialized]
		public string UploadState = string.Empty;
		
		/// <summary>
		/// Entry type of TemplateFileUploadList.
		/// </summary>
		public class TemplateUploadInfo{
			public string ComId;
			public string ResourceGroupId;
			public object ResourceJson;
			public string FilePath;
		}
		
		private AbstractTemplateBehaviour templateBehaviour;
		private bool isPreparing = false;
		private bool isReady = false;
		/// <summary>
		/// Stays false if Start found no template behaviour or PrepareResources has not finished.
		/// </summary>
		public bool IsReady
		{
			get{
				if(templateBehaviour==null){
					return false;
				}
				return isReady;
			}
		}
		
		public override void ReadFields()
		{
			base.ReadFields();
			// A missing or non-numeric count leaves 0, which restores an empty map; a repeated
			// name makes Add throw.
			int.TryParse(GetSerializeVariable("AllComsNumber"),out AllComsNumber);
			AllComs.Clear();
			for (int i = 0; i < AllComsNumber; i++) {
				AllComs.Add(GetSerializeVariable("AllComName"+i),GetSerializeComponent("AllCom"+i) as TemplateBase);
			}
			ConfigFilePath = GetSerializeVariable("ConfigFilePath");
		}
		
		public override void SaveFields()
		{
			base.SaveFields();
			// The count is saved first so ReadFields knows how many AllComName/AllCom pairs to
			// read back.
			AllComsNumber = AllComs.Count;
			AddSerializeVariable("AllComsNumber",AllComsNumber);
			int i = 0;
			foreach(var temp in AllComs){
				AddSerializeVariable("AllComName"+i,temp.Key);
				AddSerializeComponent("AllCom"+i,temp.Value);
				i++;
			}
			AddSerializeVariable("ConfigFilePath",ConfigFilePath);
		}

		/// <summary>
		/// Replaces the whole map. Every call generates fresh ids, so resources keyed by earlier
		/// ids no longer match.
		/// </summary>
		public void GetAllTemplateCom(){
			Templates = this.GetComponentsInChildren<TemplateBase>();
			AllComs = new Dictionary<string, TemplateBase>();
			for (int i = 0; i < Templates.Length; i++) {
				string tempString = GenerateComId(i);
				AllComs.Add(tempString, Templates[i]);
			}
		}
		
		//上传时需先登录，使用username,password登录获取userId
		public IEnumerator UserLogin(){

			using (WWW www = new WWW (string.Format ("http://passport.example/service/login?username={0}&password={1}", 
			                                                         WWW.EscapeURL(UserName), WWW.EscapeURL(Password)))) {
				
				yield return www;
				
				if (www.error == null) {
					var resultDict = Json.Deserialize (www.text) as Dictionary<string, object>;
					if (resultDict ["errorCode"].ToString () == "0") {
						var tempDict = resultDict ["result"] as Dictionary<string, object>;
						UserId = tempDict ["id"].ToString ();
					} else {
						Debug.LogError (www.text);
					}
				} else {
					Debug.LogError (www.error);
				}
			}
		}
		
		private Hashtable GenerateTextResourceGroupJson(string singleText,string uniqueString){
			// The hash is cast to uint so the id string is never negative: a hash of -5 becomes
			// 4294967291. The tick count makes repeated calls with the same text differ.
			var templateIdString = ((uint)(uniqueString+DateTime.Now.Ticks.ToString()).GetHashCode()).ToString();
			//resource
			Hashtable jsonText = new Hashtable();
			jsonText.Add("id",templateIdString);
			jsonText.Add("timestamp",templateIdString);
			jsonText.Add("type","text");
			jsonText.Add("text",singleText);
			//resources
			Hashtable jsonTexts = new Hashtable();
			jsonTexts.Add("text",jsonText);
			//resourceGroup
			Hashtable jsonResourceGroup = new Hashtable();
			jsonResourceGroup.Add("id",templateIdString);
			jsonResourceGroup.Add("uuid",templateIdString);
			jsonResourceGroup.Add("timestamp",templateIdString);
			jsonResourceGroup.Add("type","text");
			jsonResourceGroup.Add("resources",jsonTexts);
			
			//completeJson
			Hashtable completeJson = new Hashtable();
			completeJson.Add("resourceGroup",jsonResourceGroup);
			return completeJson;
		}

		private string GenerateComId(int comIndex){
			// The int concatenates with the tick string, for example "3" followed by the ticks,
			// before hashing, so indexes generated in the same tick still get different strings.
			return ((uint)(comIndex+DateTime.Now.Ticks.ToString()).GetHashCode()).ToString();
		}

		void Start () {
			//实例化template family
			var resource = Resources.Load("TemplateResources");
			GameObject templateObject = UnityEngine.Object.Instantiate(resource) as GameObject;
			templateObject.name = "TemplateResources";
			Transform templateTransform = templateObject.transform;
			// The prefab clone sits at this object's origin with identity rotation and unit scale.
			templateTransform.parent = transform;
			templateTransform.localPosition = Vector3.zero;
			templateTransform.localRotation = Quaternion.identity;
			templateTransform.localScale = Vector3.one;

			//从 template family 中 获取资源数据
			templateBehaviour =templateObject.GetComponent<AbstractTemplateBehaviour>();

			//资源填充
			if(templateBehaviour == null){
				Debug.LogError("Can't find template behaviour");
				return;
			}
			StartCoroutine(PrepareResources());
		}

		/// <summary>
		/// Deactivating the GameObject stops its coroutines; if preparation was under way it
		/// restarts from the beginning here. On the first enable isPreparing is still false, so
		/// Start alone launches it.
		/// </summary>
		void OnEnable (){
			if(isPreparing){
				StartCoroutine(PrepareResources());
			}
		}

		IEnumerator PrepareResources(){
			isPreparing = true;
			// Polls once per frame until the template behaviour has its resources.
			while(!templateBehaviour.IsReady()){
				yield return 0;
			}

			var tempTextDict = templateBehaviour.GetTextResources();
			var tempImageDict = templateBehaviour.GetImageResources();
			var tempAudioDict = templateBehaviour.GetAudioResources();
			var tempVideoDict = templateBehaviour.GetVideoResources();
			// The first branch whose component type matches and whose dictionary has a non-empty
			// list for the id is used. Multi-resource components get the whole list and its count,
			// others only the first entry; anything else is logged as missing.
			foreach(var comId in AllComs.Keys){
				if(AllComs[comId] is ImageTemplate && tempImageDict != null && tempImageDict.ContainsKey(comId) && tempImageDict[comId].Count != 0){
					ImageTemplate temp = AllComs[comId] as ImageTemplate;
					if(temp.IsMultiResource){
						temp.AllTextures = tempImageDict[comId];
						temp.TexturesNumber = tempImageDict[comId].Count;
					}else{
						temp.SingleTexture = tempImageDict[comId][0];
					}
				}else if(AllComs[comId] is AudioTemplate && tempAudioDict != null && tempAudioDict.ContainsKey(comId) && tempAudioDict[comId].Count != 0){
					AudioTemplate temp = AllComs[comId] as AudioTemplate;
					if(temp.IsMultiResource){
						temp.AllClips = tempAudioDict[comId];
						temp.ClipsNumber = tempAudioDict[comId].Count;
					}else{
						temp.SingleClip = tempAudioDict[comId][0];
					}
				}else if(AllComs[comId] is VideoTemplate && tempVideoDict != null && tempVideoDict.ContainsKey(comId) && tempVideoDict[comId].Count != 0){
					VideoTemplate temp = AllComs[comId] as VideoTemplate;
					if(temp.IsMultiResource){
						temp.AllVideos = tempVideoDict[comId];
						temp.VideosNumber = tempVideoDict[comId].Count;
					}else{
						temp.SingleVideo = tempVideoDict[comId][0];
					}
				}else if(AllComs[comId] is TextTemplate && tempTextDict != null && tempTextDict.ContainsKey(comId) && tempTextDict[comId].Count != 0){
					TextTemplate temp = AllComs[comId] as TextTemplate;
					if(temp.IsMultiResource){
						temp.AllTexts = tempTextDict[comId];
						temp.TextsNumber = tempTextDict[comId].Count;
					}else{
						temp.SingleText = tempTextDict[comId][0];
					}
				}else{
					Debug.LogError("Can't find resources with id : "+comId);
				}
				// One component is filled per frame.
				yield return 0;
			}
			isPreparing = false;
			isReady = true;
		}


	}
}
