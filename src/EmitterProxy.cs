using UnityEngine;

/// <summary>
/// A shared emitter that BatchManager emits through on behalf of a particle emitter.
/// </summary>
public class EmitterProxy
{
    public ParticleEmitter emitter;

    public EmitterProxy(ParticleEmitter emitter)
    {
        this.emitter = emitter;
    }

    /// <summary>
    /// Emits count particles where source is, as source would.
    /// </summary>
    public void Emit(Transform source, int count)
    {
        emitter.transform.position = source.position;
        emitter.transform.rotation = source.rotation;
        emitter.Emit(count);
    }
}
