/*
 * Clip wrap modes with explicit values 0 to 3, including additive fade-out.
 */
using UnityEngine;
public enum ClipWrapMode
{
    Clamp = 0,
    Loop = 1,
    PingPong = 2,
    AdditiveFadeOut = 3,
}
