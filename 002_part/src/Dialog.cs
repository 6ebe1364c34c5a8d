using UnityEngine;

/// <summary>
/// Modal pop-up with a title, a message and two or three buttons; reports the choice by callback.
/// </summary>
public static class Dialog
{
	public static CoroutineHandle Confirm(string title, string message, string yes, string no, Delegates.Action<bool> callback, bool vignette, BtnColor yesColor, BtnColor noColor)
	{
		throw new System.NotImplementedException();
	}

	public static CoroutineHandle Choice(string title, string message, string choice0, string choice1, string choice2, Delegates.Action<int> callback, bool vignette, BtnColor color0, BtnColor color1, BtnColor color2)
	{
		throw new System.NotImplementedException();
	}
}
