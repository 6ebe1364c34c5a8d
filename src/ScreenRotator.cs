/*
 * Keeps the game in landscape and follows the device between its left and right landscape
 * orientations. Start turns off the iPhoneKeyboard autorotation flags, keeps the object across
 * scene loads, forces LandscapeLeft and publishes the static Inst. Update compares device and
 * screen orientation each frame and, on a landscape mismatch, turns the screen and raises
 * onOrientationChanged. SetMaterialRotationVectors gives shaders matching rotation vectors.
 */
using UnityEngine;

public class ScreenRotator : MonoBehaviour {

	public delegate void OnOrientationChanged (Orientation orientation);
	public event OnOrientationChanged onOrientationChanged;
	public enum Orientation
	{
		LandscapeLeft,
		LandscapeRight
	}
	
	public static ScreenRotator Inst = null;
	
	/// <summary>
	/// Any screen orientation other than LandscapeLeft, portrait included, reports LandscapeRight.
	/// </summary>
	public static Orientation CurrentOrientation
	{
		get
		{
			if (Screen.orientation == ScreenOrientation.LandscapeLeft)
				return Orientation.LandscapeLeft;
			else
				return Orientation.LandscapeRight;
		}
	}

	void Start () {
		
		iPhoneKeyboard.autorotateToPortrait = false;
		iPhoneKeyboard.autorotateToPortraitUpsideDown = false;
		iPhoneKeyboard.autorotateToLandscapeLeft = false;
		iPhoneKeyboard.autorotateToLandscapeRight = false;
		
		DontDestroyOnLoad(this.gameObject);
		
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		
		Inst = this;
	}
	void Update() {
		// Portrait, face-up, face-down and unknown device orientations leave the screen unchanged.
		if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeLeft)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			
			
			if (onOrientationChanged != null)
				onOrientationChanged(Orientation.LandscapeLeft);
			
			
		}
		if (Input.deviceOrientation == DeviceOrientation.LandscapeRight && Screen.orientation != ScreenOrientation.LandscapeRight)
		{
			Screen.orientation = ScreenOrientation.LandscapeRight;
			
			
			if (onOrientationChanged != null)
				onOrientationChanged(Orientation.LandscapeRight);
		}

	}
	
	public static void SetMaterialRotationVectors(Material m, Orientation orientation)
	{
		// Left orientation or GINGERBREAD and later gets identity vectors; otherwise both axes are
		// negated, a half turn. UNKNOWN and NOT_INITIALIZED are negative, so they fall below
		// GINGERBREAD.
		if (orientation == Orientation.LandscapeLeft || DeviceInfo.Version >= ANDROID_VERSION.GINGERBREAD)
		{
			m.SetVector("_RotationVector1", new Vector4(1.0f,0,0,0));
			m.SetVector("_RotationVector2", new Vector4(0,1.0f,0,0));
		}
		else
		{
			m.SetVector("_RotationVector1", new Vector4(-1.0f, 0, 0, 0));
			m.SetVector("_RotationVector2", new Vector4(0, -1.0f, 0, 0));
		}
		
	}
	
}
