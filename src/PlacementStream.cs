/*
 * Schedules object spawns and despawns along a DynamicTubePath by parametric distance u. Spawn
 * requests are added as events into a list, each optionally paired with a despawn event. The first
 * call that needs them sorts the list into an array by trigger u, and forward-only cursors walk
 * that array as callers push u ahead. Advance fires every event it passes, SkipTo only moves the
 * cursor, AdvanceDespawnablesOnly rebuilds state after a jump, and AddPlacementOffset runs a
 * second cursor that only despawns while shifting where later spawns land. Each spawned object
 * holds its despawn event as a token, so OnManuallyUnspawned can detach it.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

public class PlacementStream {
    #region Inner Classes
    /// <summary>
    /// Controls how a spawned object leaves. The AutoDespawn kinds get a paired despawn event in
    /// AddSpawnEvent; the NoDespawn kinds get none. AutoDespawnAtDist is default(DespawnType), so
    /// it is what Defaults leaves in place.
    /// </summary>
    public enum DespawnType {
        AutoDespawnAtDist,
        NoDespawnAllowMultiple,
        NoDespawnOneShot,
        /// <summary>
        /// Like AutoDespawnAtDist, but AddPlacementOffset does not fire its despawn event, so these
        /// objects stay while the placement offset grows.
        /// </summary>
        AutoDespawnAtDistUnlessPaused,
    }

    /// <summary>
    /// Stored in SpawnEventArgs.lowSpecOptions as an int and acted on only under the low graphic
    /// setting. HideEverything and HideRandom are checked when a spawn fires; HideEven and HideOdd
    /// are checked by SceneMgr when grid bars are expanded.
    /// </summary>
    public enum LowSpecOptions {
        Show,
        HideEverything,
        HideEven,
        HideOdd,
        HideRandom,
    }

    /// <summary>
    /// Everything one spawn needs. It is a struct held by value in each StreamSpawnEvent, so
    /// changing the caller's copy after AddSpawnEvent does not reach events already added.
    /// </summary>
    public struct SpawnEventArgs {
        /// <summary>
        /// Track position of the object before uPlacementOffset is added; both trigger u values are
        /// measured back from it.
        /// </summary>
        public float u;
        public float spawnDist;
        public float despawnDist;
        public float v;
        /// <summary>
        /// Half-extent of the object along u; it widens both trigger distances through SpawnDist
        /// and DespawnDist.
        /// </summary>
        public float uRange;
        public float vRange;
        public ParametricTransform prefab;
        public ComboCounter comboCounter;
        public int comboIndex;

        public bool offset;
        public bool rotate;
        public bool scale;
        public bool flip;

        public SnapEaseType easing;
        public DespawnType despawnType;
        public bool unskippable;

        /// <summary>
        /// With spawnDist 64 and uRange 4, the spawn fires at u - 68; with despawnDist -8,
        /// DespawnDist is -12 and the despawn fires at u + 12.
        /// </summary>
        public float SpawnDist { get { return spawnDist + uRange; } }
        public float DespawnDist { get { return despawnDist - uRange; } }
        public Vector3 localScale;
        public bool autoScale;
        /// <summary>
        /// Subtracted from the tube radius to get the radial offset; SceneMgr fills it from the bar
        /// radius.
        /// </summary>
        public float offsetFromFloor;
        public bool worldRelative;
        public bool jackRelative;
        public int lowSpecOptions;
        /// <summary>
        /// Compared with Random.Range(1f, 100f) under HideRandom, so it acts as a percentage: 25
        /// hides about a quarter of spawns.
        /// </summary>
        public float hidingChance;
        public Dictionary<FieldInfo, object> customFields;
        /// <summary>
        /// Zero turns off the distance-from-Jack culling in StreamSpawnEvent.Trigger.
        /// </summary>
        public float maxVDistFromJack;

        /// <summary>
        /// Fields not set here stay zero, false or null: AutoDespawnAtDist, no u or v range, no
        /// scaling flags and no culling.
        /// </summary>
        public static SpawnEventArgs Defaults
        {
            get {
                return new SpawnEventArgs {
                    spawnDist = 64f,
                    despawnDist = -8f,
                    offset = true,
                    rotate = true,
                    localScale = Vector3.one
                };
            }
        }
    }

    class StreamEvent {
        public float uTrigger;

        /// <summary>
        /// Fires Trigger when uTrigger lies between uFrom and uTo as MathUtil.InRange defines it.
        /// The result tells the caller's cursor whether to step on to the next event.
        /// </summary>
        public bool Advance(float uFrom, float uTo, PlacementStream stream) {
            if(MathUtil.InRange(uTrigger, uFrom, uTo)) {
                Trigger(stream);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same range test without firing, used to walk a cursor past events.
        /// </summary>
        public bool CanAdvance(float uFrom, float uTo) {
            if(MathUtil.InRange(uTrigger, uFrom, uTo)) {
                return true;
            }
            return false;
        }

        public virtual void Trigger(PlacementStream stream) {}
    }

    /// <summary>
    /// unspawn is the paired despawn event, or null for the NoDespawn kinds.
    /// </summary>
    class StreamSpawnEvent : StreamEvent {
        public SpawnEventArgs args;
        public StreamUnspawnEvent unspawn;

        public override void Trigger(PlacementStream stream) {
            base.Trigger(stream);
            // Nothing spawns when prefab is null (which includes a NoDespawnOneShot event that has
            // already fired). Nothing spawns under the low setting with HideEverything, or with
            // HideRandom when the roll lands at or under hidingChance.
            if(args.prefab == null ||
                (Options.Inst.graphicSetting == GraphicSetting.Low && args.lowSpecOptions == (int)LowSpecOptions.HideEverything) ||
                ((Options.Inst.graphicSetting == GraphicSetting.Low && args.lowSpecOptions == (int)LowSpecOptions.HideRandom) && (UnityEngine.Random.Range(1f,100f) <= args.hidingChance))
            ) {
                return;
            }
            var jack = Jack.Inst;

            // Combos
            if(args.comboCounter != null && args.comboIndex == 0) {
                args.comboCounter.Reset();
            }

            // Determine position
            float meU = args.u + stream.uPlacementOffset;
            // The radius is kept for autoScale below. The radial offset is radius -
            // offsetFromFloor, so radius 4.4 and offsetFromFloor 1 give 3.4; it is zero when
            // offset is off.
            float radius = stream.spline.GetRadiusAt(meU);
            float meOffset = radius;
            meOffset -= args.offsetFromFloor;
            if(!args.offset) {
                meOffset = 0f;
            }
            float meV = args.v;
            // Adds the signed angle between the spline normal and world down, as a fraction of a
            // turn, to v. The cross-product test against the spline direction picks the sign, so a
            // normal 90 degrees from down shifts v by 0.25 one way or the other.
            if(args.worldRelative) {
                var normal = stream.spline.GetOffsetAt(meU);
                float dAngle = Vector3.Angle(normal, Vector3.down);
                if(Vector3.Dot(Vector3.Cross(normal, Vector3.down), stream.spline.GetDerivAt(meU)) < 0f) {
                    dAngle = -dAngle;
                }
                meV += dAngle / 360f;
            }
            if(args.jackRelative) {
                meV += jack.ParametricTransform.v;
            }

            // Culling
            if(args.offset && args.maxVDistFromJack != 0f) {
                if(jack != null && jack.ParametricTransform.spline != null) {
                    if(args.comboCounter == null || args.comboIndex < 0) {
                        // no combo, or combo found only 0 for some reason
                        var jackV = jack.ParametricTransform.v;
                        float dV = MathUtil.DiffWrappedPlusMinusHalf(meV, jackV);
                        dV = MathUtil.Abs(dV * jack.ParametricTransform.GetCurrentTubeRadius() * MathUtil.TAU);
                        if(dV > args.maxVDistFromJack) {
                            return;
                        }
                    }
                }
            }

            // SpawnMgr gets all placement data. A null result ends the trigger with nothing linked
            // and no pending count added.
            var me = SpawnMgr.Inst.Spawn<ParametricTransform>(
                args.prefab,
                stream.spline,
                new ParametricCoords(meU, meV, meOffset),
                args.uRange,
                args.vRange,
                args.offsetFromFloor,
                args.comboCounter,
                args.comboIndex,
                args.lowSpecOptions,
                args.hidingChance,
                args.customFields
            );
            if(me == null) {
                return;
            }

            // Setup basic stuff
            if(args.scale) {
                me.target.localScale = args.localScale;
                // autoScale scales by radius / 4.4, so a tube of radius 8.8 doubles the configured
                // scale.
                if(args.autoScale) {
                    // "Default" scale results in a radius of 4.4
                    me.target.localScale *= (radius / 4.4f);
                }
            }
            me.applyToRotation = args.rotate;
            if(!args.rotate) {
                me.target.rotation = Quaternion.identity;
            }

            // Play special fx (e.g. 'pop out from floor' effect)
            if(args.easing == SnapEaseType.None) {
                UpdateMgr.Inst.StartSequence(me, me.SnapIntoWorld(1f), SequenceType.Normal, false);
            } else if(args.easing == SnapEaseType.Scale) {
                UpdateMgr.Inst.StartSequence(me, me.ScaleIntoWorld(false), SequenceType.Normal, false);
            } else if(args.easing == SnapEaseType.HalfMotion) {
                UpdateMgr.Inst.StartSequence(me, me.SnapIntoWorld(0.5f), SequenceType.Normal, false);
            } else if(args.easing == SnapEaseType.ReverseMotion) {
                UpdateMgr.Inst.StartSequence(me, me.SnapIntoWorld(-1f), SequenceType.Normal, false);
            } else if(args.easing == SnapEaseType.ScaleUp) {
                // Don't run Scale-Up animation for floors during Intro because we know they'll be there.
                // It's better for performance to not bother rendering these objects for the animation.
                if(!(me is UVFloor) || (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.Intro &&
                        GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.StartingDelay)) {
                    UpdateMgr.Inst.StartSequence(me, me.ScaleIntoWorld(true), SequenceType.Normal, false);
                }
            } else if(args.easing == SnapEaseType.Rotate) {
                UpdateMgr.Inst.StartSequence(me, me.SpinIntoWorld(), SequenceType.Normal, false);
            }

            me.stream = stream;
            // The object and its despawn event reference each other, and numPendingUnspawns counts
            // the object until the despawn event or OnManuallyUnspawned decrements it.
            if(unspawn != null) {
                unspawn.spawnedObject = me;
                me.streamToken = unspawn;
                stream.numPendingUnspawns++;
            } else {
                if(args.despawnType == DespawnType.NoDespawnOneShot) {
                    // This clears prefab only in this event's own args copy, so any later Trigger
                    // of the event returns at the first check.
                    args.prefab = null; // kill ourselves
                }
            }
        }
    }

    class StreamUnspawnEvent : StreamEvent {
        public ParametricTransform spawnedObject;
        public bool allowSecondaryUDespawn;

        /// <summary>
        /// spawnedObject is null when nothing was spawned or OnManuallyUnspawned already detached
        /// it, so the pending count drops only once per spawned object.
        /// </summary>
        public override void Trigger(PlacementStream stream) {
            base.Trigger(stream);
            if(spawnedObject != null) {
                spawnedObject.streamToken = null;
                SpawnMgr.Inst.Unspawn(spawnedObject);
                spawnedObject = null;
                stream.numPendingUnspawns--;
            }
        }
    }

    /// <summary>
    /// Orders events by uTrigger ascending. Array.Sort is not stable, so events with equal uTrigger
    /// have no guaranteed order.
    /// </summary>
    struct StreamEventsByUAscending : IComparer {
        int IComparer.Compare(object a, object b) {
            var ev1 = (StreamEvent)a;
            var ev2 = (StreamEvent)b;
            return ev1.uTrigger.CompareTo(ev2.uTrigger);
        }
    }

    /// <summary>
    /// Running count with its peak. PreAllocateSpawnObjects uses it to find the most instances of
    /// one prefab alive at the same time.
    /// </summary>
    class MaxCounter {
        public int cur;
        public int max;

        public void Add(int i) {
            cur += i;
            max = MathUtil.Max(cur, max);
        }
    }
    #endregion

    /// <summary>
    /// While streamEventsList is non-null it holds the current events and the array is stale.
    /// EnsureDynamic and EnsureStatic switch between the two forms.
    /// </summary>
    List<StreamEvent> streamEventsList;  // null if array is up-to-date
    StreamEvent[] streamEvents;
    internal DynamicTubePath spline;
    /// <summary>
    /// Highest u the primary cursor has reached. It starts at negative infinity, so the first
    /// forward call covers every event triggering at or below its u.
    /// </summary>
    internal float lastU;
    /// <summary>
    /// Added to each spawn's u at trigger time; only AddPlacementOffset grows it.
    /// </summary>
    internal float uPlacementOffset;
    int nextIndex;
    /// <summary>
    /// Secondary cursor used by AddPlacementOffset. Advance, SkipTo and AdvanceDespawnablesOnly
    /// resync it to the primary cursor.
    /// </summary>
    float lastUSecondary;
    int nextIndexSecondary;
    /// <summary>
    /// Number of spawned objects still linked to a despawn event; SceneMgr waits for it to reach
    /// zero before dropping a substream.
    /// </summary>
    internal int numPendingUnspawns = 0;
    /// <summary>
    /// Called by SceneMgr when it removes this stream from its active substream list.
    /// </summary>
    internal Delegates.Action onRemoved = null;

    public PlacementStream(DynamicTubePath spline) {
        this.spline = spline;
        Reset();
    }

    /// <summary>
    /// Drops all events and rewinds both cursors and the offset; EnsureDynamic leaves an empty list
    /// ready for AddSpawnEvent.
    /// </summary>
    public void Reset() {
        streamEventsList = null;
        streamEvents = null;
        EnsureDynamic();
        lastU = Mathf.NegativeInfinity;
        lastUSecondary = lastU;
        uPlacementOffset = 0f;
        nextIndex = 0;
        nextIndexSecondary = 0;
    }

    /// <summary>
    /// With Defaults and u 100, the spawn triggers at 36 and the despawn at 108. The spawn event is
    /// added first, but both end up in trigger order once EnsureStatic sorts them.
    /// </summary>
    public void AddSpawnEvent(SpawnEventArgs args) {
        EnsureDynamic();
        StreamUnspawnEvent unspawnEv;
        if(args.despawnType == DespawnType.AutoDespawnAtDist || args.despawnType == DespawnType.AutoDespawnAtDistUnlessPaused) {
            unspawnEv = new StreamUnspawnEvent { uTrigger = args.u - args.DespawnDist };
            unspawnEv.allowSecondaryUDespawn = args.despawnType != DespawnType.AutoDespawnAtDistUnlessPaused;
        } else {
            unspawnEv = null;
        }
        var spawnEv = new StreamSpawnEvent { uTrigger = args.u - args.SpawnDist, args = args, unspawn = unspawnEv };
        streamEventsList.Add(spawnEv);
        if(unspawnEv != null) {
            streamEventsList.Add(unspawnEv);
            // Warns when the despawn would trigger at or before the spawn.
            if(args.DespawnDist >= args.SpawnDist) {
                Debug.LogWarning("Spawn Dist should be greater than Despawn Dist (" + args.prefab + ")");
            }
        }
    }

    /// <summary>
    /// Does nothing unless u is beyond lastU, so the stream only moves forward. The cursor fires
    /// events until one is out of range; the wrap check stops the loop after every event has been
    /// visited once in a call.
    /// </summary>
    public void Advance(float u) {
        if(u <= lastU) {
            return;
        }
        EnsureStatic();

        int iCount = streamEvents.Length;
        if(iCount != 0) {
            int iFirst = nextIndex;

            while(streamEvents[nextIndex].Advance(lastU, u, this)) {
                nextIndex++;
                if(nextIndex == iCount) {
                    nextIndex = 0;
                }
                if(nextIndex == iFirst) {
                    break; // wrapped around
                }
            }
        }
        lastU = u;
        lastUSecondary = u;
        nextIndexSecondary = nextIndex;
    }

    /// <summary>
    /// Moves the cursor and lastU to u without firing anything, so the events it passes are never
    /// triggered.
    /// </summary>
    public void SkipTo(float u) {
        if(u <= lastU) {
            return;
        }
        EnsureStatic();

        int iCount = streamEvents.Length;
        if(iCount != 0) {
            int iFirst = nextIndex;

            while(streamEvents[nextIndex].CanAdvance(lastU, u)) {
                nextIndex++;
                if(nextIndex == iCount) {
                    nextIndex = 0;
                }
                if(nextIndex == iFirst) {
                    break; // wrapped around
                }
            }
        }
        lastU = u;
        lastUSecondary = u;
        nextIndexSecondary = nextIndex;
    }

    /// <summary>
    /// Used after a jump: despawn events in range fire, and they only act if their object is
    /// linked. A passed spawn fires only if it is unskippable, or despawnable with its despawn
    /// trigger beyond u, so only objects that would still exist at u appear. NoDespawn spawns that
    /// are not unskippable are passed without firing.
    /// </summary>
    public void AdvanceDespawnablesOnly(float u) {
        if(u <= lastU) {
            return;
        }
        EnsureStatic();

        int iCount = streamEvents.Length;
        if(iCount != 0) {
            int iFirst = nextIndex;

            while(true) {
                var ev = streamEvents[nextIndex];
                if(!ev.CanAdvance(lastU, u)) {
                    break;
                }

                var spawnEv = ev as StreamSpawnEvent;
                if(spawnEv == null) {
                    ev.Trigger(this);
                } else if(spawnEv.args.despawnType == DespawnType.AutoDespawnAtDist ||
                        spawnEv.args.despawnType == DespawnType.AutoDespawnAtDistUnlessPaused || spawnEv.args.unskippable) {
                    // despawnable object being passed -- spawn it
                    if(spawnEv.args.unskippable || (spawnEv.unspawn != null && !MathUtil.InRange(spawnEv.unspawn.uTrigger, spawnEv.uTrigger, u))) {
                        // ...but only if it'll be despawned after
                        ev.Trigger(this);
                    }
                }

                nextIndex++;
                if(nextIndex == iCount) {
                    nextIndex = 0;
                }
                if(nextIndex == iFirst) {
                    break; // wrapped around
                }
            }
        }
        lastU = u;
        lastUSecondary = u;
        nextIndexSecondary = nextIndex;
    }

    /// <summary>
    /// Grows the offset and moves the secondary cursor by du from lastUSecondary, firing only
    /// despawn events that allow it; spawns are never fired here. On a fresh stream, lastUSecondary
    /// is negative infinity, so the sum stays there and the call only sets the offset.
    /// </summary>
    public float AddPlacementOffset(float du) {
        uPlacementOffset += du;

        float u = lastUSecondary + du;
        EnsureStatic();

        int iCount = streamEvents.Length;
        if(iCount != 0) {
            int iFirst = nextIndexSecondary;

            while(true) {
                var ev = streamEvents[nextIndexSecondary];
                if(!ev.CanAdvance(lastUSecondary, u)) {
                    break;
                }

                var unspawnEv = ev as StreamUnspawnEvent;
                if(unspawnEv != null && unspawnEv.allowSecondaryUDespawn) {
                    unspawnEv.Trigger(this);
                }

                nextIndexSecondary++;
                if(nextIndexSecondary == iCount) {
                    nextIndexSecondary = 0;
                }
                if(nextIndexSecondary == iFirst) {
                    break; // wrapped around
                }
            }
        }
        lastUSecondary = u;
        return lastUSecondary;
    }

    /// <summary>
    /// Checkpoints are numbered from 1 in trigger order, counting spawn events whose prefab is a
    /// CheckpointEvent. For id 2 with that checkpoint at u 300, the stream rebuilds to 295 and
    /// SceneMgr restarts from there. An id with no match changes nothing.
    /// </summary>
    public void RestoreCheckpoint(int id) {
        EnsureStatic();

        int curID = 1;
        foreach (var ev in streamEvents) {
            var spawnEv = ev as StreamSpawnEvent;
            if(spawnEv != null) {
                var checkpointDetector = spawnEv.args.prefab as CheckpointEvent;
                if(checkpointDetector != null) {
                    if(curID == id) {
                        float setU = spawnEv.args.u - 5f;
                        AdvanceDespawnablesOnly(setU);
                        SceneMgr.Inst.SetInitialU(setU);
                        break;
                    } else {
                        curID++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Trigger u at the primary cursor, or 0 with no events. Once every event has been passed, the
    /// cursor has wrapped to index 0, so this returns the earliest trigger.
    /// </summary>
    public float GetNextEventU() {
        EnsureStatic();
        int iCount = streamEvents.Length;
        if(iCount != 0) {
            return streamEvents[nextIndex].uTrigger;
        }
        return 0f;
    }

    /// <summary>
    /// Simulates the sorted events, counting each auto-despawned prefab up at its spawn and down at
    /// its despawn. The peak count is how many instances are preallocated. spawnedObject
    /// temporarily holds the prefab as a marker and is cleared when the matching despawn is
    /// reached.
    /// </summary>
    public void PreAllocateSpawnObjects() {
        EnsureStatic();
        var maxRequiredObjects = new Dictionary<ParametricTransform, MaxCounter>();
        foreach (var ev in streamEvents) {
            var spawnEv = ev as StreamSpawnEvent;
            if(spawnEv != null) {
                if(spawnEv.args.prefab != null) {
                    var unspawnEv = spawnEv.unspawn;
                    if(unspawnEv != null) {
                        unspawnEv.spawnedObject = spawnEv.args.prefab;
                        if(!maxRequiredObjects.ContainsKey(spawnEv.args.prefab)) {
                            maxRequiredObjects[spawnEv.args.prefab] = new MaxCounter();
                        }
                        maxRequiredObjects[spawnEv.args.prefab].Add(1);
                    }
                }
            }
            var unspawnEv2 = ev as StreamUnspawnEvent;
            if(unspawnEv2 != null) {
                if(unspawnEv2.spawnedObject != null) {
                    if(!maxRequiredObjects.ContainsKey(unspawnEv2.spawnedObject)) {
                        maxRequiredObjects[spawnEv.args.prefab] = new MaxCounter();
                    }
                    maxRequiredObjects[unspawnEv2.spawnedObject].Add(-1);
                    unspawnEv2.spawnedObject = null;
                }
            }
        }
        foreach (var p in maxRequiredObjects) {
            for(int i=0; i<p.Value.max; i++) {
                SpawnMgr.Inst.PreAllocate(p.Key, false);
            }
        }
    }

    //-------------------------------------------------------------------------

    internal void OnManuallyUnspawned(object token) {
        // token is the despawn event stored in the object's streamToken. Clearing spawnedObject
        // turns that event into a no-op later, and the count is decremented here instead.
        var unspawnEv = (StreamUnspawnEvent)token;
        if(unspawnEv != null) {
            unspawnEv.spawnedObject = null;
            numPendingUnspawns--;
        }
    }

    /// <summary>
    /// Switches to list form for adding, copying any sorted array so that existing events are kept.
    /// </summary>
    void EnsureDynamic() {
        if(streamEventsList == null) {
            if(streamEvents == null) {
                streamEventsList = new List<StreamEvent>();
            } else {
                streamEventsList = new List<StreamEvent>(streamEvents);
            }
        }
    }

    /// <summary>
    /// Sorts once per batch of additions; calls that need order go through here, and repeated calls
    /// are cheap while no events are added.
    /// </summary>
    void EnsureStatic() {
        if(streamEventsList != null) {
            // convert list to sorted array
            streamEvents = streamEventsList.ToArray();
            streamEventsList = null;
            Array.Sort(streamEvents, new StreamEventsByUAscending());
        }
    }
}
