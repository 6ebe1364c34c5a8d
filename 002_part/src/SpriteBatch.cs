using System;
using UnityEngine;

/// <summary>
/// A 2D canvas that holds an Anim with its sprites and texts, drawn from one atlas.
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
		throw new NotImplementedException();
	}

	public void Reinitialize(bool rebuild)
	{
		throw new NotImplementedException();
	}
}
