/*
 * Delegate receiving a ParametricTransform-derived target and a firstTime flag.
 */
using UnityEngine;

public delegate void BeforeWake<T>(T target, bool firstTime) where T : ParametricTransform;
