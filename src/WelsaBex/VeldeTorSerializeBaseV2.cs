/*
 * Lets Unity store four kinds of name-keyed data: string values, components, textures and audio
 * clips. Before serialization, each dictionary is copied into a pair of index-aligned name and
 * value lists; after deserialization, the lists are turned back into dictionaries. Subclasses fill
 * the dictionaries in SaveFields with the Add methods. They read the data back in ReadFields with
 * the Get methods. The two overrides form a save and restore pair around Unity's serialization
 * callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelsaBex
{
	public class VeldeTorSerializeBaseV2 : MonoBehaviour, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Only the lists are serialized; the dictionaries are rebuilt from them each time the
		/// object is loaded.
		/// </summary>
		[SerializeField]
		private List<string> variableNames = new List<string>();
		[SerializeField]
		private List<string> variableList = new List<string>();
		private Dictionary<string, string> variableDict = new Dictionary<string, string>();

		[SerializeField]
		private List<string> componentNames = new List<string>();
		[SerializeField]
		private List<Component> componentList = new List<Component>();
		private Dictionary<string, Component> componentDict = new Dictionary<string, Component>();

		[SerializeField]
		private List<string> textureNames = new List<string>();
		[SerializeField]
		private List<Texture2D> textureList = new List<Texture2D>();
		private Dictionary<string, Texture2D> textureDict = new Dictionary<string, Texture2D>();

		[SerializeField]
		private List<string> audioClipNames = new List<string>();
		[SerializeField]
		private List<AudioClip> audioClipList = new List<AudioClip>();
		private Dictionary<string, AudioClip> audioClipDict = new Dictionary<string, AudioClip>();


		/// <summary>
		/// An override should call this base first, since it empties all four dictionaries;
		/// otherwise repeated serialization re-adds names and each Add logs a duplicate-key error.
		/// </summary>
		public virtual void SaveFields()
		{
			variableDict.Clear();
			componentDict.Clear();
			textureDict.Clear();
			audioClipDict.Clear();
		}

		public virtual void ReadFields()
		{
		}


		public void AddSerializeVariable(string name, System.Object value)
		{
			try
			{
				// Any value becomes its ToString text, so a float or int must be parsed again when
				// read back; a null value is kept as null.
				variableDict.Add(name, value != null ? value.ToString() : null);
			}
			catch (Exception e)
			{
				Debug.LogError("Add variable key: " + name + "\n" + e.ToString());
			}
		}

		public void AddSerializeComponent(string name, Component com)
		{
			try
			{
				componentDict.Add(name, com);
			}
			catch (Exception e)
			{
				Debug.LogError("Add component key: " + name + "\n" + e.ToString());
			}
		}

		public void AddSerializeTexture2D(string name, Texture2D tex)
		{
			try
			{
				// A repeated or null name is logged rather than thrown, and the dictionary keeps
				// its earlier entry.
				textureDict.Add(name, tex);
			}
			catch (Exception e)
			{
				Debug.LogError("Add texture key : " + name + "\n" + e.ToString());
			}
		}

		public void AddSerializeAudioClip(string name, AudioClip clip)
		{
			try
			{
				audioClipDict.Add(name, clip);
			}
			catch (Exception e)
			{
				Debug.LogError("Add audio clip key : " + name + "\n" + e.ToString());
			}
		}

		public string GetSerializeVariable(string name)
		{
			try
			{
				// The catch turns a missing or null name into a null result, the same as a stored
				// null.
				return variableDict[name];
			}
			catch (Exception)
			{
			}
			return null;
		}

		public Component GetSerializeComponent(string name)
		{
			try
			{
				return componentDict[name];
			}
			catch (Exception)
			{
			}
			return null;
		}

		public Texture2D GetSerializeTexture2D(string name)
		{
			try
			{
				// Textures and audio clips are held as references, so a null result can also mean
				// an asset that was assigned but no longer exists.
				return textureDict[name];
			}
			catch (Exception)
			{
			}
			return null;
		}

		public AudioClip GetSerializeAudioClip(string name)
		{
			try
			{
				return audioClipDict[name];
			}
			catch (Exception)
			{
			}
			return null;
		}




		public void OnBeforeSerialize()
		{
			// Filling the dictionaries before copying keeps the four list pairs matching what
			// SaveFields just wrote, with names and values at the same index.
			SaveFields();


			variableNames.Clear();
			variableList.Clear();
			foreach (KeyValuePair<string, string> pair in variableDict)
			{
				variableNames.Add(pair.Key);
				variableList.Add(pair.Value);
			}

			componentNames.Clear();
			componentList.Clear();
			foreach (KeyValuePair<string, Component> pair in componentDict)
			{
				componentNames.Add(pair.Key);
				componentList.Add(pair.Value);
			}

			textureNames.Clear();
			textureList.Clear();
			foreach (KeyValuePair<string, Texture2D> pair in textureDict)
			{
				textureNames.Add(pair.Key);
				textureList.Add(pair.Value);
			}

			audioClipNames.Clear();
			audioClipList.Clear();
			foreach (KeyValuePair<string, AudioClip> pair in audioClipDict)
			{
				audioClipNames.Add(pair.Key);
				audioClipList.Add(pair.Value);
			}
		}

		public void OnAfterDeserialize()
		{
			variableDict = new Dictionary<string, string>();
			// Each dictionary takes only as many pairs as its shorter list holds, so a list edited
			// out of step loses its extra entries. A name appearing twice throws from Add and
			// stops the rebuild of the later dictionaries.
			for (int i = 0; i != Mathf.Min(variableNames.Count, variableList.Count); i++)
				variableDict.Add(variableNames[i], variableList[i]);

			componentDict = new Dictionary<string, Component>();
			for (int i = 0; i != Mathf.Min(componentNames.Count, componentList.Count); i++)
				componentDict.Add(componentNames[i], componentList[i]);

			textureDict = new Dictionary<string, Texture2D>();
			for (int i = 0; i != Mathf.Min(textureNames.Count, textureList.Count); i++)
				textureDict.Add(textureNames[i], textureList[i]);

			audioClipDict = new Dictionary<string, AudioClip>();
			for (int i = 0; i != Mathf.Min(audioClipNames.Count, audioClipList.Count); i++)
				audioClipDict.Add(audioClipNames[i], audioClipList[i]);


			// ReadFields is called last, once all four dictionaries have been rebuilt from their
			// lists.
			ReadFields();
		}
	}
}
