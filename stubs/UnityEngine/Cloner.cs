// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// Instantiate: copies a hierarchy and its components' serialized fields, as a prefab copy does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 7;

        internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).mGameObject;
            }
            // Unity's Instantiate also copies other Objects, such as ScriptableObjects or
            // materials, while this stub throws for anything that is neither a GameObject nor a
            // Component.
            if (source == null)
            {
                throw new ArgumentException("Only GameObjects and Components are instantiated here: " + original);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            bool wasBuildingAssets = EngineLoop.buildingAssets;
            EngineLoop.buildingAssets = false;
            EngineLoop.sSuppress++;
            try
            {
                copy = CopyHierarchy(source.mTransform, null, map);
                copy.name = source.name + "(Clone)";
                Transform t = copy.mTransform;
                t.mLocalPosition = place ? position : source.mTransform.position;
                t.mLocalRotation = place ? rotation : source.mTransform.rotation;
                t.mLocalScale = source.mTransform.mLocalScale;
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    Component from = pair.Key as Component;
                    if (from != null && !(from is Transform))
                    {
                        CopyFields(from, (Component)pair.Value, map);
                    }
                }
            }
            finally
            {
                EngineLoop.sSuppress--;
                EngineLoop.buildingAssets = wasBuildingAssets;
            }
            EngineLoop.ActivateTree(copy);
            return map[original];
        }

        private static GameObject CopyHierarchy(Transform from, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject source = from.mGameObject;
            GameObject go = new GameObject(source.name);
            go.mActiveSelf = source.mActiveSelf;
            go.layer = source.layer;
            map[source] = go;
            map[from] = go.mTransform;
            Transform t = go.mTransform;
            t.mLocalPosition = from.mLocalPosition;
            t.mLocalRotation = from.mLocalRotation;
            t.mLocalScale = from.mLocalScale;
            if (parent != null)
            {
                t.Attach(parent);
            }
            foreach (Component c in source.mComponents)
            {
                if (c is Transform || c.mDestroyed)
                {
                    continue;
                }
                Component added = go.AttachNew(c.GetType());
                if (c is Behaviour)
                {
                    ((Behaviour)added).mEnabled = ((Behaviour)c).mEnabled;
                }
                map[c] = added;
            }
            foreach (Transform child in from.mChildren)
            {
                CopyHierarchy(child, t, map);
            }
            return go;
        }

        // The engine's own components copy all their fields but the [NonSerialized] ones; the
        // game's copy what Unity serializes: public fields and [SerializeField] ones.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                CopyDeclaredFields(t, from, to, map, engineType, 0);
            }
        }

        private static void CopyDeclaredFields(Type t, object from, object to, Dictionary<Object, Object> map, bool engineType, int depth)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral)
                {
                    continue;
                }
                if (!engineType && ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(f.FieldType)))
                {
                    continue;
                }
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly)
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            return IsSerializableUserType(t);
        }

        private static bool IsSerializableUserType(Type t)
        {
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || !t.IsDefined(typeof(SerializableAttribute), false))
            {
                return false;
            }
            string assembly = t.Assembly.GetName().Name;
            return t.Assembly != typeof(object).Assembly && !assembly.StartsWith("System") && t.Assembly != typeof(Object).Assembly;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy in this stub, while Unity's serializer gives a
            // null field of a [Serializable] class type a new default instance.
            if (value == null)
            {
                return null;
            }
            Object o = value as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Assembly == typeof(Object).Assembly))
            {
                return value;
            }
            if (t.IsArray)
            {
                Array from = (Array)value;
                Type element = t.GetElementType();
                if (element.IsPrimitive || element.IsEnum || (element.IsValueType && element.Assembly == typeof(Object).Assembly))
                {
                    return from.Clone();
                }
                Array to = Array.CreateInstance(element, from.Length);
                for (int i = 0; i < from.Length; i++)
                {
                    to.SetValue(CopyValue(from.GetValue(i), map, depth), i);
                }
                return to;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList to = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    to.Add(CopyValue(item, map, depth));
                }
                return to;
            }
            if (depth >= MaxDepth || !IsSerializableUserType(t))
            {
                return value;
            }
            object copy;
            if (t.IsValueType)
            {
                copy = value;
            }
            else if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                copy = Activator.CreateInstance(t, true);
            }
            else
            {
                copy = RuntimeHelpers.GetUninitializedObject(t);
            }
            for (Type k = t; k != null && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
            {
                CopyDeclaredFields(k, value, copy, map, false, depth + 1);
            }
            return copy;
        }
    }
}
