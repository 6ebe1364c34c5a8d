using System;
using UnityEngine;

/// <summary>
/// One layer of an Anim: its sprites and texts, its tracks, overlays played on top and overrides.
/// </summary>
public class AnimLayer : MonoBehaviour
{
	/// <summary>
	/// An overlay track playing on top of the layer's main track.
	/// </summary>
	public class OverlayInfo
	{
		public bool done;
	}

	[Serializable]
	public class LayerTrack
	{
		public float length;
	}

	public Sprite KeySprite;
	public TextField KeyTextField;
	public Sprite[] Sprites;
	public TextField[] Texts;
	public Transform Root;
	public LayerTrack[] tracks;

	public Optional<int> trackOverride;
	public Optional<float> timeOverride;

	public float CurrentTrackLength
	{
		get { throw new NotImplementedException(); }
	}

	public bool AtEnd
	{
		get { throw new NotImplementedException(); }
	}

	public bool AtStart
	{
		get { throw new NotImplementedException(); }
	}

	public Sprite FindSprite(string spriteName)
	{
		foreach (Sprite s in Sprites)
		{
			if (s != null && s.name == spriteName)
			{
				return s;
			}
		}
		return null;
	}

	public TextField FindTextField(string textName)
	{
		foreach (TextField t in Texts)
		{
			if (t != null && t.name == textName)
			{
				return t;
			}
		}
		return null;
	}

	public void EnableRendering(bool enable)
	{
		throw new NotImplementedException();
	}

	public OverlayInfo OverlayPlay(int track, bool restart = false)
	{
		throw new NotImplementedException();
	}

	public OverlayInfo OverlayLoop(int track, float startTime = 0, int weightTrack = -1, float weightFrom = 0, float weightTo = 1)
	{
		throw new NotImplementedException();
	}

	public OverlayInfo OverlayRewind(int track)
	{
		throw new NotImplementedException();
	}

	public OverlayInfo OverlayRewindReverse(int track)
	{
		throw new NotImplementedException();
	}

	public void RemoveOverlay(OverlayInfo overlay)
	{
		throw new NotImplementedException();
	}

	public void RemoveOverlays()
	{
		throw new NotImplementedException();
	}

	public void OverridePlay()
	{
		throw new NotImplementedException();
	}

	public void OverrideRewind()
	{
		throw new NotImplementedException();
	}

	public void OverrideLoopForever()
	{
		throw new NotImplementedException();
	}

	public void DeactivateOverrides()
	{
		throw new NotImplementedException();
	}
}
