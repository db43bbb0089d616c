/*
 * Lets Unity store name-keyed values and component references by copying two dictionaries into
 * paired name and value lists around serialization. Subclasses override SaveFields to fill the
 * dictionaries through the Add methods. They override ReadFields to read values back through the
 * Get methods once the dictionaries are rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelsaBex
{
	public class VeldeTorSerializeBase : MonoBehaviour, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Each names list stays index-aligned with its value list, so names[i] labels values[i].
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


		/// <summary>
		/// Overrides should call this first; without the clear, each serialization re-adds existing
		/// names and every Add logs a duplicate-key error.
		/// </summary>
		public virtual void SaveFields()
		{
			variableDict.Clear();

			componentDict.Clear();
		}

		public virtual void ReadFields()
		{
		}


		public void AddSerializeVariable(string name, System.Object value)
		{
			try
			{
				// Values are stored as their ToString text, so readers must parse them back, while
				// null stays null. A repeated name is logged and the first value is kept.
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

		public string GetSerializeVariable(string name)
		{
			try
			{
				// A missing name and a stored null both return null, so the two cases can't be
				// told apart.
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



		public void OnBeforeSerialize()
		{
			// SaveFields runs first so the lists are built from freshly filled dictionaries.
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
		}

		public void OnAfterDeserialize()
		{
			variableDict = new Dictionary<string, string>();
			// Pairs are rebuilt up to the shorter list, so unmatched entries are dropped. A
			// repeated name in the lists makes Add throw and stops the rebuild.
			for (int i = 0; i != Mathf.Min(variableNames.Count, variableList.Count); i++)
				variableDict.Add(variableNames[i], variableList[i]);

			componentDict = new Dictionary<string, Component>();
			for (int i = 0; i != Mathf.Min(componentNames.Count, componentList.Count); i++)
				componentDict.Add(componentNames[i], componentList[i]);



			// ReadFields runs only after both dictionaries are rebuilt, so its Get calls see all
			// stored entries.
			ReadFields();
		}
	}
}
