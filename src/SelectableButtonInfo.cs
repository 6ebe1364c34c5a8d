using UnityEngine;

/// <summary>
/// A button as SelectionUI sees it: its layer, hit sprite, overlay tracks, click action and
/// neighbours in each direction.
/// </summary>
public class SelectableButtonInfo
{
	public AnimLayer layer;
	public Sprite collisionSprite;
	public int pressOverlayTrack;
	public int releaseOverlayTrack;
	public Delegates.Action onClicked;

	public SelectableButtonInfo up;
	public SelectableButtonInfo down;
	public SelectableButtonInfo left;
	public SelectableButtonInfo right;
	public SelectableButtonInfo left2;
	public SelectableButtonInfo right2;
	public SelectableButtonInfo up2;

	public bool selected;
}
