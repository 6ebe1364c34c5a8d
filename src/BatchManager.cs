using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shares mutable material copies and batched particle emission between objects.
/// </summary>
public class BatchManager : MonoBehaviour
{
    public static BatchManager Inst;

    private Dictionary<Material, Dictionary<MutableType, Material>> mMutableMaterials = new Dictionary<Material, Dictionary<MutableType, Material>>();
    private Dictionary<string, EmitterProxy> mProxies = new Dictionary<string, EmitterProxy>();

    void Awake()
    {
        Inst = this;
    }

    public Material GetOrCreateMutableMaterial(Material material, MutableType type)
    {
        Dictionary<MutableType, Material> byType;
        if (!mMutableMaterials.TryGetValue(material, out byType))
        {
            byType = new Dictionary<MutableType, Material>();
            mMutableMaterials[material] = byType;
        }
        Material mutable;
        if (!byType.TryGetValue(type, out mutable))
        {
            mutable = new Material(material);
            byType[type] = mutable;
        }
        return mutable;
    }

    /// <summary>
    /// Emitters of the same name (the copies of one prefab) share one proxy, made from the first.
    /// </summary>
    public void EmitThroughProxy(ParticleEmitter emitter, int count, ref EmitterProxy proxy)
    {
        if (proxy == null && !mProxies.TryGetValue(emitter.name, out proxy))
        {
            ParticleEmitter copy = (ParticleEmitter)Instantiate(emitter);
            copy.transform.parent = transform;
            proxy = new EmitterProxy(copy);
            mProxies[emitter.name] = proxy;
        }
        proxy.Emit(emitter.transform, count);
    }
}
