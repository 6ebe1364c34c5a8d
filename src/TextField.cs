using UnityEngine;

/// <summary>
/// A line or block of text drawn by a SpriteBatch; it keeps the string it shows, not glyphs.
/// </summary>
public class TextField : MonoBehaviour
{
	public string text = string.Empty;
	public float maxWidth;
	public int maxLines;
	public Color modColor = Color.white;

	private bool mRendering = true;

	public Transform Root
	{
		get { return transform; }
	}

	/// <summary>
	/// Whether the text is drawn: enabled itself and within a drawn layer and anim.
	/// </summary>
	public bool IsRendering
	{
		get { return mRendering && Anim.IsShown(transform); }
	}

	/// <summary>
	/// Shows a string that the caller has already localised (looked up in Text).
	/// </summary>
	public void DrawLocalizedText(string localizedText, bool wrap = true)
	{
		text = localizedText;
	}

	public void EnableRendering(bool enable)
	{
		mRendering = enable;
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
