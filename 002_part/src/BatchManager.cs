using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shares mutable material copies and batched particle emission between objects.
/// </summary>
public class BatchManager : MonoBehaviour
{
    public static BatchManager Inst;

    private Dictionary<Material, Dictionary<MutableType, Material>> mMutableMaterials = new Dictionary<Material, Dictionary<MutableType, Material>>();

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

    public void EmitThroughProxy(ParticleEmitter emitter, int count, ref EmitterProxy proxy)
    {
        throw new System.NotImplementedException();
    }
}
