/*
 * Pools instances of ParametricTransform prefabs and places them on a DynamicTubePath spline at
 * given coordinates. Each prefab's next field heads a singly linked free list of sleeping copies,
 * while a spawned copy's next points back to its prefab, so Unspawn can find that list without a
 * lookup. Both spawn paths pop from the list or instantiate, set placement data, then call Create
 * for new objects or WakeUp for reused ones. PreAllocate pushes fresh copies onto the same list.
 * Awake must run first, since it sets the static Inst and the Root that new objects are parented
 * under.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using UObject = UnityEngine.Object;

public class SpawnMgr : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; SpawnWithConfig calls through it rather than this.
    /// </summary>
    public static SpawnMgr Inst;

    public event Action<ParametricTransform> onWillSpawn;

    Transform mRoot;
    public Transform Root {
        get { return mRoot; }
    }

    public T SpawnObject<T>(T prefab, DynamicTubePath spline, ParametricCoords location, BeforeWake<T> beforeWake = null) where T : ParametricTransform {
        T item;
        var isNew = (prefab.next == null);
        if (isNew) {
            item = (T)Instantiate(prefab);
        }
        else {
            // Pops the head of the free list, e.g. with prefab -> A -> B, A is taken and
            // prefab.next becomes B.
            item = (T)prefab.next;
            prefab.next = prefab.next.next;
            // A copy whose sleepCount is -1 has never been woken, so it is treated as new and goes
            // through Create instead of WakeUp.
            if (item.sleepCount == -1) {
                item.sleepCount = 1;
                isNew = true;
                item.WakeUpPreallocated();
            }
        }

        // From here on next is the back link to the prefab, which Unspawn relies on.
        item.next = prefab;
        item.coords = location;
        item.spline = spline;

        // The callback sees the placed item and whether it is new before Create or WakeUp runs.
        if (beforeWake!=null) {
            beforeWake(item, isNew);
        }

        if (isNew) item.Create();
        else item.WakeUp();

        item.ApplyToTransform();

        if (onWillSpawn != null) {
            onWillSpawn(item);
        }

        // New items are parented after onWillSpawn here, whereas Spawn parents them before the
        // transform is applied.
        if (isNew) {
            item.target.parent = mRoot;
        }

        return item;
    }

    public T Spawn<T>(T prefab, DynamicTubePath spline, ParametricCoords location, float uRange = 0.0f, float vRange = 0.0f, float rTracker = 0.0f,
        ComboCounter comboCounter = null, int comboIndex = 0, int lowSpecOptions = 0, float hidingChance = 0.0f, Dictionary<FieldInfo, object> customFields = null) where T : ParametricTransform {
        T item;
        var isNew = (prefab.next == null);
        if (isNew) {
            item = (T)Instantiate(prefab);
        }
        else {
            item = (T)prefab.next;
            prefab.next = prefab.next.next;
            if (item.sleepCount == -1) {
                item.sleepCount = 1;
                isNew = true;
                item.WakeUpPreallocated();
            }
        }

        item.next = prefab;
        item.coords = location;
        item.spline = spline;
        item.uRange = uRange;
        item.vRange = vRange;
        item.rTracker = rTracker;
        item.comboCounter = comboCounter;
        item.comboIndex = comboIndex;
        item.nextInCombo = null;
        // Appends the item to the counter's chain of combo members through its tail pointer.
        if (comboCounter != null) {
            if (comboCounter.tail != null) {
                comboCounter.tail.nextInCombo = item;
                item.nextInCombo = null;
            }
            comboCounter.tail = item;
        }

        if (customFields != null) {
            foreach (var pair in customFields) {
                var value = pair.Value;
                // A Unity object whose ToString gives "null" is stored as a true null reference.
                if ((value is UObject) && (value != null) && (value.ToString() == "null"))
                    value = null;
                pair.Key.SetValue(item, value);
            }
        }
        if (isNew) item.Create();
        else item.WakeUp();

        if (isNew) {
            item.target.parent = mRoot;
        }

        // If Create or WakeUp left the item sleeping, the caller gets null and onWillSpawn is not
        // raised.
        if (item.sleeping) return null;

        item.ApplyToTransform();

        if (onWillSpawn != null) {
            onWillSpawn(item);
        }

        return item;
    }

    public T SpawnWithConfig<T>(T prefab, DynamicTubePath spline, ParametricCoords location, float uRange = 0.0f, float vRange = 0.0f, float rTracker = 0.0f,
        ComboCounter comboCounter = null, int comboIndex = 0, int lowSpecOptions = 0, float hidingChance = 0.0f, Dictionary<FieldInfo, object> customFields = null)
        where T : ParametricTransform {
        var item = Inst.Spawn(prefab,spline,location,uRange,vRange,rTracker,comboCounter,comboIndex,lowSpecOptions,hidingChance,customFields);
        SpawnConfig.ApplyDirect(item);
        return item;
    }

    public void Unspawn(ParametricTransform instance) {
        // The sleeping check keeps a second Unspawn from pushing the same instance twice; the
        // three assignments undo the pop in Spawn, turning prefab -> B back into prefab -> A -> B.
        if (!instance.sleeping) {
            var prefab = instance.next;
            instance.next = prefab.next;
            prefab.next = instance;
            // Clearing the tail makes the next spawn with this counter start a new chain.
            if (instance.comboCounter != null && instance == instance.comboCounter.tail)
                instance.comboCounter.tail = null;
            instance.Sleep();
        }
    }

    public void PreAllocate(ParametricTransform prefab, bool byPreallocator = false) {
        var copy = (ParametricTransform)Instantiate(prefab);
        copy.OnPreAllocated();
        copy.target.parent = mRoot;
        // Pushes the copy onto the head of the prefab's free list.
        copy.next = prefab.next;
        prefab.next = copy;
    }

    void Awake() {
        Inst = this;
        // Creates the container transform that new instances are parented under.
        var rootGo = new GameObject();
        rootGo.name = "SpawnObjects";
        mRoot = rootGo.transform;
    }

    public void Initialize() {

    }

    void OnDestroy() {
        Inst = null;
    }
}
