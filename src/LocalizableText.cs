using System;
using UnityEngine;

/// <summary>
/// Base of components whose texts are translated: they hand out their texts per language and
/// take their data from a spreadsheet import.
/// </summary>
public abstract class LocalizableText : MonoBehaviour
{
	public abstract string[] GetTexts(Language lang);

	public abstract void SetDataFromGoogleDoc(object[] data);

	public abstract Type GetDataType();
}
