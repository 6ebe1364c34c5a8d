using UnityEngine;

/// <summary>
/// The game's own 2D sprite: one atlas symbol drawn by a SpriteBatch, with a touch hit test. Its
/// transform sits at the symbol's top-left corner in canvas units (x right, y up, the canvas's
/// top-left corner at the batch's origin), so its screen rect follows the transforms above it.
/// </summary>
public class Sprite : MonoBehaviour
{
	public int symbol;
	public bool visible = true;
	public Color modColor = Color.white;

	public Transform Root
	{
		get { return transform; }
	}

	/// <summary>
	/// How near the point (normalised screen position, origin bottom-left) is to the sprite's
	/// centre: 1 there, falling to 0 at the edge of its rect widened on each side by extraX/extraY
	/// times its size; 0 outside or while the sprite is not drawn.
	/// </summary>
	public float Clickedness(Vector2 point, float extraX = 0, float extraY = 0)
	{
		SpriteBatch batch = SceneHelper.SearchUpwardsFor<SpriteBatch>(transform);
		if (!visible || batch == null || batch.canvasWidth <= 0 || batch.canvasHeight <= 0 || !Anim.IsShown(transform))
		{
			return 0;
		}
		SpriteBatch.Atlas atlas = batch.GetAtlas();
		if (atlas == null || atlas.symbols == null || symbol < 0 || symbol >= atlas.symbols.Length)
		{
			return 0;
		}
		Vector2 size = new Vector2(atlas.symbols[symbol].size.x / batch.canvasWidth, atlas.symbols[symbol].size.y / batch.canvasHeight);
		Vector3 corner = batch.transform.InverseTransformPoint(transform.position);
		float halfWidth = size.x * (0.5f + extraX);
		float halfHeight = size.y * (0.5f + extraY);
		if (halfWidth <= 0 || halfHeight <= 0)
		{
			return 0;
		}
		float dx = Mathf.Abs(point.x - (corner.x / batch.canvasWidth + size.x * 0.5f)) / halfWidth;
		float dy = Mathf.Abs(point.y - (1 + corner.y / batch.canvasHeight - size.y * 0.5f)) / halfHeight;
		return Mathf.Max(0, 1 - Mathf.Max(dx, dy));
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
