using UnityEngine;

/// <summary>
/// Keeps its part of a sprite batch's canvas in shape on a screen of another shape: it is scaled
/// down along the longer side of the screen about its anchor point of the canvas, which stays put.
/// </summary>
public class RescaleScreenFX : MonoBehaviour
{
    public enum XAnchor
    {
        Center
    }

    public enum YAnchor
    {
        Top
    }

    // Each anchor's place as a fraction of the canvas, from its left and from its top.
    private static readonly float[] kX = { 0.5f };
    private static readonly float[] kY = { 0f };

    public XAnchor xAnchor;
    public YAnchor yAnchor;

    private Vector3 mPosition;

    void Awake()
    {
        mPosition = transform.localPosition;
    }

    void LateUpdate()
    {
        SpriteBatch batch = SceneHelper.SearchUpwardsFor<SpriteBatch>(transform.parent);
        if (batch == null)
        {
            return;
        }
        // The canvas's top-left corner is the batch's origin, y up.
        float aspect = (float)Screen.width / Screen.height / (batch.canvasWidth / batch.canvasHeight);
        Vector3 scale = aspect > 1 ? new Vector3(1 / aspect, 1, 1) : new Vector3(1, aspect, 1);
        Vector3 anchor = new Vector3(kX[(int)xAnchor] * batch.canvasWidth, -kY[(int)yAnchor] * batch.canvasHeight, 0);
        transform.localScale = scale;
        transform.localPosition = anchor + Vector3.Scale(scale, mPosition - anchor);
    }
}
