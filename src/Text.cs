using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Localised strings by key for the current language, read in Awake from a `key=value` file. A
/// child table (GetChildText) holds the keys written `ChildName.key` in the same file.
/// </summary>
public class Text : MonoBehaviour
{
	public static Text Inst;

	public Language currentLanguage;

	/// <summary>
	/// Relative to the working directory, else to a folder above the game's assembly.
	/// </summary>
	public string dataPath = "data/text_en.txt";

	private Dictionary<string, string> mStrings = new Dictionary<string, string>();

	public string this[string key]
	{
		get
		{
			string value;
			return mStrings.TryGetValue(key, out value) ? value : key;
		}
	}

	void Awake()
	{
		// Child tables are Text components too; only the first one becomes the singleton and reads
		// the file.
		if (Inst == null)
		{
			Inst = this;
			Load();
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public Text GetChildText(string childName)
	{
		Transform child = transform.Find(childName);
		Text table = child != null ? child.GetComponent<Text>() : null;
		if (table == null)
		{
			GameObject go = new GameObject(childName);
			go.transform.parent = transform;
			table = go.AddComponent<Text>();
			table.currentLanguage = currentLanguage;
			string prefix = childName + ".";
			foreach (KeyValuePair<string, string> entry in mStrings)
			{
				if (entry.Key.StartsWith(prefix, StringComparison.Ordinal))
				{
					table.mStrings[entry.Key.Substring(prefix.Length)] = entry.Value;
				}
			}
		}
		return table;
	}

	public void SetIfContains(string key, ref string result)
	{
		if (mStrings.ContainsKey(key))
		{
			result = key;
		}
	}

	private void Load()
	{
		string path = dataPath;
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); !File.Exists(path) && dir != null; dir = dir.Parent)
		{
			path = Path.Combine(dir.FullName, dataPath);
		}
		if (!File.Exists(path))
		{
			Debug.LogError("Text: no string table at " + dataPath);
			return;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			int split = line.IndexOf('=');
			if (split > 0)
			{
				mStrings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
			}
		}
	}
}
