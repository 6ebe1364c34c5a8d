using UnityEngine;

/// <summary>
/// A line or block of text drawn by a SpriteBatch.
/// </summary>
public class TextField : MonoBehaviour
{
	public string text = string.Empty;
	public float maxWidth;
	public int maxLines;
	public Color modColor = Color.white;
	public Transform Root;

	private bool mIsRendering = true;

	public bool IsRendering
	{
		get { return mIsRendering; }
	}

	public void DrawLocalizedText(string localizedText, bool wrap = true)
	{
		text = localizedText;
	}

	public void EnableRendering(bool enable)
	{
		mIsRendering = enable;
	}

	public void SetMaxLines(int lines)
	{
		maxLines = lines;
	}

	public void SetMaxWidth(float width)
	{
		maxWidth = width;
	}
}
