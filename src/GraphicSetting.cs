/*
 * Two graphics quality levels: High is 0, Low is 1.
 */
using UnityEngine;

public enum GraphicSetting{
	High,
	Low
}
