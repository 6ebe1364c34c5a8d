using UnityEngine;

/// <summary>
/// A shared emitter that BatchManager emits through on behalf of a particle emitter.
/// </summary>
public class EmitterProxy
{
}
