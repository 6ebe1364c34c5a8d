using UnityEngine;

/// <summary>
/// A 2D animation of a sprite batch: named layers played together along numbered tracks.
/// </summary>
public class Anim : MonoBehaviour
{
	public SpriteBatch Batch;
	public AnimLayer[] Layers;

	public int currentTrackIndex;
	public float time;
	public float length;
	public float speed = 1;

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

	public bool AtEnd
	{
		get { return time >= length; }
	}

	public bool AtStart
	{
		get { return time <= 0; }
	}

	public void PlayTrack(int track, float trackSpeed, LoopType loopType)
	{
		throw new System.NotImplementedException();
	}

	public void EnableRendering(bool enable, bool includeLayers = true)
	{
		throw new System.NotImplementedException();
	}
}
