using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A collision shape in the tube's parametric space (x around v in metres, y along r, z along u),
/// taking part in collisions while its object is awake and enabled.
/// </summary>
public class CollisionBody : MonoBehaviour
{
    public CollisionShapeType shape;
    public Vector3 extent;
    public Vector3 offset;
    public CollisionLayer layer;
    public CollisionTag tag;
    public ParametricTransform parametricTransform;
    public Transform root;

    [NonSerialized]
    public object userData;

    [NonSerialized]
    internal CollisionCallback callback;
    [NonSerialized]
    internal CollisionChecker checker;
    [NonSerialized]
    internal List<CollisionBody> contacts;
    [NonSerialized]
    internal bool registered;

    void Awake()
    {
        contacts = new List<CollisionBody>();
        registered = false;
        if (parametricTransform == null)
        {
            parametricTransform = SceneHelper.SearchUpwardsFor<ParametricTransform>(transform);
        }
        if (root == null)
        {
            root = parametricTransform != null ? parametricTransform.transform : transform;
        }
    }

    void OnEnable()
    {
        CollisionManager.Register(this);
    }

    void OnDisable()
    {
        CollisionManager.Unregister(this);
    }

    void OnDestroy()
    {
        CollisionManager.Unregister(this);
    }

    public bool IsIntersectingSomething()
    {
        return contacts != null && contacts.Count > 0;
    }

    /// <summary>
    /// Sets owner's body (owner itself when it is a body) to call callback on entering contact,
    /// when checker (if any) agrees, and to carry owner as its userData.
    /// </summary>
    public static CollisionBody SetupCallbacks(Component owner, CollisionCallback callback, CollisionChecker checker = null)
    {
        CollisionBody body = owner as CollisionBody;
        if (body == null)
        {
            body = owner.GetComponent<CollisionBody>();
        }
        if (body == null)
        {
            body = owner.GetComponentInChildren<CollisionBody>();
        }
        body.callback = callback;
        body.checker = checker;
        body.userData = owner;
        return body;
    }
}
