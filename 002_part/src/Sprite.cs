using UnityEngine;

/// <summary>
/// The game's own 2D sprite: one atlas symbol drawn by a SpriteBatch, with a touch hit test.
/// </summary>
public class Sprite : MonoBehaviour
{
	public int symbol;
	public bool visible = true;
	public Color modColor = Color.white;
	public Transform Root;

	public float Clickedness(Vector2 point, float extraX = 0, float extraY = 0)
	{
		throw new System.NotImplementedException();
	}

	public bool Clicked(Vector2 point, float extraX = 0, float extraY = 0)
	{
		return Clickedness(point, extraX, extraY) > 0;
	}

	public void EnableRendering(bool enable)
	{
		visible = enable;
	}
}
