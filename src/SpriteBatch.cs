using System;
using UnityEngine;

/// <summary>
/// A 2D canvas that holds an Anim with its sprites and texts, drawn from one atlas. The canvas is
/// canvasWidth by canvasHeight units, its top-left corner at the batch's origin, y up.
/// </summary>
public class SpriteBatch : MonoBehaviour
{
	[Serializable]
	public class Symbol
	{
		public Vector2 size;
	}

	[Serializable]
	public class Atlas
	{
		public Symbol[] symbols;
	}

	public float canvasWidth;
	public float canvasHeight;
	public Atlas atlas;

	public Anim GetAnim()
	{
		return GetComponentInChildren<Anim>();
	}

	public TextField GetTextField(string textName)
	{
		foreach (TextField t in GetComponentsInChildren<TextField>())
		{
			if (t.name == textName)
			{
				return t;
			}
		}
		return null;
	}

	public Atlas GetAtlas()
	{
		return atlas;
	}

	/// <summary>
	/// Takes in layers added under the anim since it was built (duplicated layers).
	/// </summary>
	public void Reinitialize(bool rebuild)
	{
		Anim anim = GetAnim();
		anim.Layers = anim.gameObject.GetComponentsInChildren<AnimLayer>(true);
	}
}
