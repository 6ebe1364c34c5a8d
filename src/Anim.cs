using UnityEngine;

/// <summary>
/// A 2D animation of a sprite batch: named layers played together along numbered tracks, on real
/// time (Time.deltaTime), so menus animate while the game is paused.
/// </summary>
public class Anim : MonoBehaviour
{
	public SpriteBatch Batch;
	public AnimLayer[] Layers;

	public int currentTrackIndex;
	public float time;
	public float speed = 1;

	private LoopType mLoopType = LoopType.Clamp;
	private bool mRendering = true;

	public AnimLayer this[string layerName]
	{
		get
		{
			foreach (AnimLayer layer in Layers)
			{
				if (layer != null && layer.name == layerName)
				{
					return layer;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The current track's length: the longest of the layers' tracks of that index.
	/// </summary>
	public float length
	{
		get
		{
			float longest = 0;
			foreach (AnimLayer layer in Layers)
			{
				if (layer != null)
				{
					longest = Mathf.Max(longest, layer.TrackLength(currentTrackIndex));
				}
			}
			return longest;
		}
	}

	public bool AtEnd
	{
		get { return time >= length; }
	}

	public bool AtStart
	{
		get { return time <= 0; }
	}

	void Awake()
	{
		if (Layers == null || Layers.Length == 0)
		{
			Layers = gameObject.GetComponentsInChildren<AnimLayer>(true);
		}
		if (Batch == null)
		{
			Batch = SceneHelper.SearchUpwardsFor<SpriteBatch>(transform);
		}
	}

	void Update()
	{
		time = Step(time, ref speed, length, mLoopType, Time.deltaTime);
	}

	/// <summary>
	/// Plays a track from its start (or from its end when the speed is negative).
	/// </summary>
	public void PlayTrack(int track, float trackSpeed, LoopType loopType)
	{
		currentTrackIndex = track;
		speed = trackSpeed;
		mLoopType = loopType;
		time = trackSpeed < 0 ? length : 0;
	}

	public void EnableRendering(bool enable, bool includeLayers = true)
	{
		mRendering = enable;
		if (includeLayers)
		{
			foreach (AnimLayer layer in Layers)
			{
				if (layer != null)
				{
					layer.EnableRendering(enable);
				}
			}
		}
	}

	/// <summary>
	/// Moves a track time on by dt at the given speed, wrapping, bouncing or clamping at the ends.
	/// </summary>
	internal static float Step(float t, ref float trackSpeed, float trackLength, LoopType loopType, float dt)
	{
		t += dt * trackSpeed;
		if (loopType == LoopType.Loop && trackLength > 0)
		{
			t -= Mathf.Floor(t / trackLength) * trackLength;
		}
		else if (loopType == LoopType.PingPong && (t < 0 || t > trackLength))
		{
			t = t < 0 ? -t : 2 * trackLength - t;
			trackSpeed = -trackSpeed;
		}
		return Mathf.Clamp(t, 0, trackLength);
	}

	/// <summary>
	/// Whether what is on t is drawn: its object active and every anim and layer above it rendering.
	/// </summary>
	internal static bool IsShown(Transform t)
	{
		if (!t.gameObject.activeInHierarchy)
		{
			return false;
		}
		for (; t != null; t = t.parent)
		{
			AnimLayer layer = t.GetComponent<AnimLayer>();
			Anim anim = t.GetComponent<Anim>();
			if ((layer != null && !layer.IsRendering) || (anim != null && !anim.mRendering))
			{
				return false;
			}
		}
		return true;
	}
}
