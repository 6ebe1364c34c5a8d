using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One layer of an Anim: its sprites and texts, its tracks, overlays played on top and overrides.
/// The layer follows its Anim's track and time unless trackOverride/timeOverride hold a value.
/// </summary>
public class AnimLayer : MonoBehaviour
{
	/// <summary>
	/// An overlay track playing on top of the layer's main track.
	/// </summary>
	public class OverlayInfo
	{
		public bool done;

		internal int track;
		internal float time;
		internal float speed;
		internal LoopType loopType;
		internal bool removeWhenDone;
		internal int weightTrack = -1;
		internal float weightFrom;
		internal float weightTo = 1;
		internal float weight = 1;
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
	public LayerTrack[] tracks;

	public Optional<int> trackOverride;
	public Optional<float> timeOverride;

	private List<OverlayInfo> mOverlays = new List<OverlayInfo>();
	private float mOverrideSpeed;
	private LoopType mOverrideLoopType;
	private bool mRendering = true;
	private Anim mAnim;

	public Transform Root
	{
		get { return transform; }
	}

	public float CurrentTrackLength
	{
		get { return TrackLength(CurrentTrack); }
	}

	public bool AtEnd
	{
		get { return CurrentTime >= CurrentTrackLength; }
	}

	public bool AtStart
	{
		get { return CurrentTime <= 0; }
	}

	internal bool IsRendering
	{
		get { return mRendering; }
	}

	private Anim Owner
	{
		get
		{
			if (mAnim == null)
			{
				mAnim = SceneHelper.SearchUpwardsFor<Anim>(transform);
			}
			return mAnim;
		}
	}

	private int CurrentTrack
	{
		get
		{
			if (trackOverride.HasValue)
			{
				return trackOverride.Value;
			}
			return Owner != null ? Owner.currentTrackIndex : 0;
		}
	}

	private float CurrentTime
	{
		get
		{
			if (timeOverride.HasValue)
			{
				return timeOverride.Value;
			}
			return Owner != null ? Mathf.Clamp(Owner.time, 0, CurrentTrackLength) : 0;
		}
	}

	void Awake()
	{
		if (Sprites == null || Sprites.Length == 0)
		{
			Sprites = gameObject.GetComponentsInChildren<Sprite>(true);
		}
		if (Texts == null || Texts.Length == 0)
		{
			Texts = gameObject.GetComponentsInChildren<TextField>(true);
		}
		if (KeySprite == null && Sprites.Length > 0)
		{
			KeySprite = Sprites[0];
		}
		if (KeyTextField == null && Texts.Length > 0)
		{
			KeyTextField = Texts[0];
		}
	}

	void Update()
	{
		float dt = Time.deltaTime;
		if (trackOverride.HasValue && timeOverride.HasValue && mOverrideSpeed != 0)
		{
			timeOverride.Value = Anim.Step(timeOverride.Value, ref mOverrideSpeed, CurrentTrackLength, mOverrideLoopType, dt);
		}
		foreach (OverlayInfo overlay in mOverlays.ToArray())
		{
			overlay.time = Anim.Step(overlay.time, ref overlay.speed, TrackLength(overlay.track), overlay.loopType, dt);
			if (overlay.loopType == LoopType.Clamp)
			{
				overlay.done = overlay.speed >= 0 ? overlay.time >= TrackLength(overlay.track) : overlay.time <= 0;
			}
			if (overlay.weightTrack >= 0)
			{
				float weightLength = TrackLength(overlay.weightTrack);
				overlay.weight = CurrentTrack != overlay.weightTrack ? overlay.weightFrom
					: Mathf.Lerp(overlay.weightFrom, overlay.weightTo, weightLength > 0 ? CurrentTime / weightLength : 1);
			}
			if (overlay.done && overlay.removeWhenDone)
			{
				mOverlays.Remove(overlay);
			}
		}
	}

	internal float TrackLength(int track)
	{
		return tracks != null && track >= 0 && track < tracks.Length && tracks[track] != null ? tracks[track].length : 0;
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
		mRendering = enable;
	}

	/// <summary>
	/// Plays the track once on top and holds its last frame until removed. A play of a track that
	/// is still playing goes on, or starts over when restart is set.
	/// </summary>
	public OverlayInfo OverlayPlay(int track, bool restart = false)
	{
		OverlayInfo playing = mOverlays.Find(o => o.track == track && !o.done && !o.removeWhenDone && o.loopType == LoopType.Clamp);
		if (playing != null && !restart)
		{
			return playing;
		}
		return AddOverlay(track, 0, 1, LoopType.Clamp, false);
	}

	/// <summary>
	/// Loops the track on top from startTime until removed; with a weightTrack, the overlay's weight
	/// goes from weightFrom to weightTo along that track while the layer plays it.
	/// </summary>
	public OverlayInfo OverlayLoop(int track, float startTime = 0, int weightTrack = -1, float weightFrom = 0, float weightTo = 1)
	{
		OverlayInfo overlay = AddOverlay(track, startTime, 1, LoopType.Loop, false);
		overlay.weightTrack = weightTrack;
		overlay.weightFrom = weightFrom;
		overlay.weightTo = weightTo;
		return overlay;
	}

	/// <summary>
	/// Plays the track backwards once, from its end to its start, then drops the overlay.
	/// </summary>
	public OverlayInfo OverlayRewind(int track)
	{
		return AddOverlay(track, TrackLength(track), -1, LoopType.Clamp, true);
	}

	/// <summary>
	/// Plays the track forwards once, from its start to its end, then drops the overlay.
	/// </summary>
	public OverlayInfo OverlayRewindReverse(int track)
	{
		return AddOverlay(track, 0, 1, LoopType.Clamp, true);
	}

	public void RemoveOverlay(OverlayInfo overlay)
	{
		mOverlays.Remove(overlay);
	}

	public void RemoveOverlays()
	{
		mOverlays.Clear();
	}

	/// <summary>
	/// Plays trackOverride once forwards, from timeOverride or from its start.
	/// </summary>
	public void OverridePlay()
	{
		StartOverride(0, 1, LoopType.Clamp);
	}

	/// <summary>
	/// Plays trackOverride once backwards, from timeOverride or from its end.
	/// </summary>
	public void OverrideRewind()
	{
		StartOverride(CurrentTrackLength, -1, LoopType.Clamp);
	}

	public void OverrideLoopForever()
	{
		StartOverride(0, 1, LoopType.Loop);
	}

	public void DeactivateOverrides()
	{
		trackOverride.HasValue = false;
		timeOverride.HasValue = false;
		mOverrideSpeed = 0;
	}

	private void StartOverride(float defaultTime, float speed, LoopType loopType)
	{
		if (!timeOverride.HasValue)
		{
			timeOverride = defaultTime;
		}
		mOverrideSpeed = speed;
		mOverrideLoopType = loopType;
	}

	// A new overlay replaces any other on the same track.
	private OverlayInfo AddOverlay(int track, float startTime, float speed, LoopType loopType, bool removeWhenDone)
	{
		mOverlays.RemoveAll(o => o.track == track);
		OverlayInfo overlay = new OverlayInfo();
		overlay.track = track;
		overlay.time = startTime;
		overlay.speed = speed;
		overlay.loopType = loopType;
		overlay.removeWhenDone = removeWhenDone;
		mOverlays.Add(overlay);
		return overlay;
	}
}
