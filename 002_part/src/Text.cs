using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Localised strings by key for the current language; child Text objects hold sub-tables.
/// </summary>
public class Text : MonoBehaviour
{
	public static Text Inst;

	public Language currentLanguage;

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
		// Child tables are Text components too; only the first one becomes the singleton.
		if (Inst == null)
		{
			Inst = this;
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
		return child != null ? child.GetComponent<Text>() : null;
	}

	public void SetIfContains(string key, ref string result)
	{
		if (mStrings.ContainsKey(key))
		{
			result = key;
		}
	}
}
