/*
 * Builds, for each IeID, the set of remote files an AR data set needs, and checks it against the
 * files the native layer reports. ARContent.Parse walks a data set's own resource group, then
 * every media node in every chapter of every target, and gathers their files into ARFiles keyed by
 * file ID. BuildARContentDic makes one ARContent per data set config and stores it by IeID. It
 * then asks NativeUIPlugin for that IeID's file list as JSON, parses the list with
 * ParseNativeJson, and for a matching file sends the local file's JSON back to native and flags
 * that file for update.
 */
using UnityEngine;
using System.Collections.Generic;
using DraveRix.MiniJSON;

namespace DraveRix {
	public class ARContent{
		public string IeID;
		private ARDeviceDataSetConfig m_DateSet;
		/// <summary>
		/// Keyed by file ID; when several resources name the same ID, the last one walked replaces
		/// the earlier entries.
		/// </summary>
		public Dictionary<string, RemoteFileInfo_Ver0_0_1> ARFiles = new Dictionary<string, RemoteFileInfo_Ver0_0_1>();
		public bool IsNativeNeedUpdate;
		public void Parse (ARDeviceDataSetConfig dataSet) {
			m_DateSet = dataSet;
			IeID = dataSet.IeID;
			CollectFileFromResGroup (dataSet.DataSetGroup);
			List<string> names = new List<string>();
			foreach (string key in dataSet.GetAllTargetNames()) {
				names.Add(key);
			}
			for(int i = 0; i < names.Count; ++i) {
				SPPConfig config = dataSet.GetTargetConfig(names[i]);
				for(int j = 0; j < config.Project_Ver0_0_1.Chapters.Count; ++j) {
					SPPChapter_Ver0_0_1 chapter = config.Project_Ver0_0_1.Chapters[j];
					for(int k = 0; k < chapter.Nodes.Count; ++k) {
						SPPNode_Ver0_0_1 node = chapter.Nodes[k];
						// Only Video, Model3D, AssetBundle, Image and Audio nodes contribute
						// files; other node types add nothing.
						switch(node.Type) {
						case ResourceType.Video:
							SPPVideo_Ver0_0_1 videoNode = node as SPPVideo_Ver0_0_1;
							CollectFileFromResGroup(videoNode.ResGroup);
							break;
							
						case ResourceType.Model3D:
							SPPModel_Ver0_0_1 modelNode = node as SPPModel_Ver0_0_1;
							CollectFileFromResGroup(modelNode.ResGroup);
							break;
							
						case ResourceType.AssetBundle:
							SPPAssetBundle_Ver0_0_1 bundleNode = node as SPPAssetBundle_Ver0_0_1;
							CollectFileFromResGroup(bundleNode.ResGroup);
							break;
							
						case ResourceType.Image:
							SPPImage_Ver0_0_1 imageNode = node as SPPImage_Ver0_0_1;
							CollectFileFromResGroup(imageNode.ResGroup);
							break;
							
						case ResourceType.Audio:
							SPPAudio_Ver0_0_1 audioNode = node as SPPAudio_Ver0_0_1;
							CollectFileFromResGroup(audioNode.ResGroup);
							break;
							
						default:
							break;
						}
					}
				}
			}
		}

		private void CollectFileFromResGroup (ResourceGroup_Ver0_0_1 group) {
			List<string> keys = new List<string>();
			foreach(string key in group.GetAllResourceKeys()){
				keys.Add(key);
			}
			for(int i = 0; i < keys.Count; i++) {
				ResourceInfo_Ver0_0_1 info = group.GetResourceInfo(keys[i]);
				foreach(RemoteFileInfo_Ver0_0_1 fileInfo in info.Files) {
					if (!ARFiles.ContainsKey(fileInfo.ID)) {
						ARFiles.Add(fileInfo.ID, fileInfo);
					} else {
						ARFiles[fileInfo.ID] = fileInfo;
					}
				}
			}
		}
	}
	
	public class SPNativeARContentManager : MonoBehaviour {
		
		public class NativeFileInfo{
			public string FileID;
			public string UuID;
			public string TimeStamp;
			public string Type;
			public string FileName;
			public string FileSize;
			public string Url;
			public string MD5;
			public string Hash;
		}

		/// <summary>
		/// One entry per IeID; a later data set with the same IeID replaces the earlier ARContent.
		/// </summary>
		public Dictionary<string, ARContent> ARContentDic = new Dictionary<string, ARContent>();
	
		void Start () {
			
		}
		
		void BuildARContentDic(ARDeviceSceneConfig sceneConfig) {
			for(int i = 0; i < sceneConfig.ARDataSetConfigs.Count; i++) {
				ARContent content = new ARContent();
				content.Parse(sceneConfig.ARDataSetConfigs[i]);
				if (!ARContentDic.ContainsKey(content.IeID)) {
					ARContentDic.Add(content.IeID, content);
				} else {
					ARContentDic[content.IeID] = content;
				}
				// The native list is fetched per IeID; a null or empty reply parses to no files,
				// so nothing is sent or flagged for that IeID.
				string json = NativeUIPlugin.NativeGetIeIdFilesArrayWithIeId(content.IeID);
				List<NativeFileInfo> fileInfo = ParseNativeJson(json);
				foreach(NativeFileInfo file in fileInfo){
					if(content.ARFiles.ContainsKey(file.FileID)){
						RemoteFileInfo_Ver0_0_1 info = content.ARFiles[file.FileID];
						// Sends the local file's JSON, not the native entry, under this IeID, and
						// marks the local entry so later steps treat it as needing an update.
						NativeUIPlugin.NativeUpdataIeIdFiles(content.IeID, info.NativeFile.FileJson);
						info.NativeFile.IsNeedUpdate = true;
						// Stops after the first file found in ARFiles.
						break;
					}
				}
			}
		}

		List<NativeFileInfo> ParseNativeJson(string json) {
			List<NativeFileInfo> result = new List<NativeFileInfo>();
			if (string.IsNullOrEmpty(json)) {
				return result;
			}
			// A reply that does not deserialize to a top-level array yields an empty list.
			List<object> fileList = Json.Deserialize(json) as List<object>;
			
			if (fileList == null)
			{
				return result;
			}
			
			for (int i = 0; i < fileList.Count; ++i)
			{
				// For
				// [{"id":"7","uuid":"u","fileName":"a","size":10,"url":"x","md5":"m","hash":"h"}]
				// one NativeFileInfo results, with FileID "7" and FileSize "10". All seven keys
				// must be present, because the dictionary indexer throws on a missing key.
				// TimeStamp and Type are left unset.
				Dictionary<string, object> fileDict = fileList[i] as Dictionary<string, object>;
				NativeFileInfo fileInfo = new NativeFileInfo();
				fileInfo.FileID = fileDict["id"].ToString();
				fileInfo.UuID = fileDict["uuid"].ToString();
				fileInfo.FileName = fileDict["fileName"].ToString();
				fileInfo.FileSize = fileDict["size"].ToString();
				fileInfo.Url = fileDict["url"].ToString();
				fileInfo.MD5 = fileDict["md5"].ToString();
				fileInfo.Hash = fileDict["hash"].ToString();
				result.Add(fileInfo);
			}
			
			return result;
		}
	}
}
