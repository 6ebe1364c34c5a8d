/*
 * Drives placement streams from Jack's movement along the track. Initialize builds the primary
 * stream for primarySpline from trackerData, after Awake has set Inst and the spline. Each
 * UpdateStreams call turns Jack's u change into stream progress, or into placement offset while
 * pausing is active. Substreams built from other tracker data run beside the primary stream: they
 * are dropped once done while paused, or moved to a dying list when pausing ends, where they stay
 * until their objects despawn. InitStreamFromTrackerData expands tracks and bars into spawn
 * events, with combo numbering, grid layout and custom field inheritance.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

public class SceneMgr : MonoBehaviour {
    /// <summary>
    /// Kept in the same order as PlacementStream.LowSpecOptions, since both are compared with the
    /// same int from a bar.
    /// </summary>
    public enum LowSpecOptions {
        Show,
        HideEverything,
        HideEven,
        HideOdd,
        HideRandom,
    }

    public static SceneMgr Inst = null;
    [NonSerialized]
    public Dictionary<DynamicTubePath, PlacementStream> mStreams = new Dictionary<DynamicTubePath, PlacementStream>();
    private List<PlacementStream> subStreams = new List<PlacementStream>();
    /// <summary>
    /// Substreams taken out of subStreams when pausing ended. They keep despawning by distance
    /// until no objects are pending.
    /// </summary>
    private List<PlacementStream> dyingSubStreams = new List<PlacementStream>();

    private struct ComboCounterAndBars {
        public ComboCounter comboCounter;
        public List<Bar> bars;
    };
    private struct ComboIndexPair {
        public ComboCounter comboCounter;
        public int comboIndex;
    };

    [NonSerialized]
    public Transform Root;
    public DynamicTubePath primarySpline;
    [HideInInspector]
    public TrackerData trackerData;
    public bool doGizmos = true;

    [NonSerialized]
    public float logicalStreamU;
    [NonSerialized]
    public float logicalStreamUSecondary;

    float mPrevJackU;
    /// <summary>
    /// Pause nesting depth; streams count as paused while it is above zero.
    /// </summary>
    int mPauseCount;

    /// <summary>
    /// EnteredLoop fires on every looping pause call, while ExitedLoop fires only when the count
    /// returns to zero.
    /// </summary>
    public void PauseStreams(bool isLoop = false) {
        mPauseCount++;
        if(isLoop) {
            GameEventMgr.Inst.TriggerEvent(this, GameEventType.EnteredLoop, null);
        }
    }

    public void UnpauseStreams(bool isLoop = false) {
        if(mPauseCount > 0) {
            mPauseCount--;
            if(mPauseCount == 0 && isLoop) {
                GameEventMgr.Inst.TriggerEvent(this, GameEventType.ExitedLoop, null);
            }
        }
    }

    public bool StreamsPaused {
        get { return mPauseCount > 0; }
    }

    public void RestoreCheckpoint(int id) {
        mStreams[primarySpline].RestoreCheckpoint(id);
    }

    /// <summary>
    /// Setting mPrevJackU as well makes the next UpdateStreams see zero movement, so the jump does
    /// not count as distance.
    /// </summary>
    public void SetInitialU(float u) {
        logicalStreamU = u;
        logicalStreamUSecondary = u;
        Jack.Inst.ParametricTransform.u = u;
        mPrevJackU = u;
    }

    /// <summary>
    /// The stream is built for loop index curLoop, so only bars whose minLoop–maxLoop range
    /// includes it are placed. AddPlacementOffset on the new stream sets its offset to uInitial, so
    /// all its content is shifted by that amount.
    /// </summary>
    public PlacementStream CreateAndActivateNonLoopingSubstream(TrackerData trackerData, float uInitial, int curLoop, DynamicTubePath spline = null) {
        if (spline == null)
            spline = primarySpline;
        PlacementStream substream = new PlacementStream(spline);
        InitStreamFromTrackerData(trackerData, substream, curLoop);
        substream.AddPlacementOffset(uInitial);
        subStreams.Add(substream);
        return substream;
    }

    public PlacementStream CreateAndActivateSubstream(TrackerData trackerData, float startDistance, float autoLoopOffset, int autoLoopCount, int simultaneousLoopCount, DynamicTubePath spline = null) {
        // Start position in offset track space: with primary offset 20, logicalStreamU 100 and
        // startDistance 50, the substream starts at 170.
        float absoluteStart = mStreams[Jack.Inst.spline].uPlacementOffset + logicalStreamU + startDistance;
        PlacementStream substream = CreateAndActivateNonLoopingSubstream(trackerData, absoluteStart, 1, spline);
        
        if(autoLoopCount > 1) {
            // Later loops are spaced by autoLoopOffset plus one track length: with uScale 200 and
            // autoLoopOffset 10, each loop starts 210 after the previous one.
            UpdateMgr.Inst.StartSequence(null, DoMaintainSubstreamLoops(trackerData, absoluteStart, autoLoopOffset + trackerData.uScale, autoLoopCount, simultaneousLoopCount, substream), SequenceType.Normal, false);
        }
        
        return substream;
    }

    /// <summary>
    /// Coroutine that adds loops one frame apart at most. numActiveLoops is shared through the
    /// closure given to every loop's onRemoved, so a new loop waits until fewer than
    /// simultaneousLoops are active. It stops at maxLoopCount or as soon as streams are not paused.
    /// </summary>
    IEnumerator DoMaintainSubstreamLoops(TrackerData trackerData, float uInitial, float loopOffset, int maxLoopCount, int simultaneousLoops, PlacementStream prevStream) {
        int totalCreatedLoops = 1;
        int numActiveLoops = 1;
        var spline = prevStream.spline;
        Delegates.Action onRemoved = delegate {
            numActiveLoops--;
        };
        prevStream.onRemoved = onRemoved;
        while(totalCreatedLoops < maxLoopCount) {
            yield return null;
            while(numActiveLoops >= simultaneousLoops) {
                yield return null;
            }
            if (!StreamsPaused) {
                break;
            }
            uInitial += loopOffset;
            numActiveLoops++;
            totalCreatedLoops++;
            prevStream = CreateAndActivateNonLoopingSubstream(trackerData, uInitial, totalCreatedLoops, spline);
            prevStream.onRemoved = onRemoved;
        }
    }

    static object CustomFieldValueConverter(SerializablePrimitive value) {
        return value.Get();
    }

    private static void InitStreamFromTrackerData(TrackerData trackerData, PlacementStream stream, int curLoop) {
        var combos = new Dictionary<int, ComboCounterAndBars>();
        // First pass groups bars of enabled tracks by comboId for this loop, skipping comboId -1,
        // and counts each group's total.
        for (int i = 0; i < trackerData.Tracks.Count; i++) {
            Track track = trackerData.Tracks[i];
            if(track.disabled) {
                continue;
            }
            for(int j = 0; j < track.Bars.Count; j++) {
                Bar bar = track.Bars[j];
                if((curLoop < bar.minLoop || curLoop > bar.maxLoop) || (bar.comboId == -1))
                       continue;
                ComboCounterAndBars countAndBars;
                if(!combos.ContainsKey(bar.comboId)) {
                    countAndBars = new ComboCounterAndBars {
                        bars = new List<Bar>(),
                        comboCounter = new ComboCounter()
                    };
                    combos[bar.comboId] = countAndBars;
                } else {
                    countAndBars = combos[bar.comboId];
                }
                countAndBars.comboCounter.comboTotal++;
                countAndBars.bars.Add(bar);
            }
        }
        var comboLookup = new Dictionary<Bar, ComboIndexPair>();
        // Each combo's bars are sorted and numbered from 0. All grid copies of a bar share its
        // index.
        foreach (var countAndBars in combos.Values) {
            Bar.SortBarList(countAndBars.bars);
            int comboIndex = 0;
            foreach (var bar in countAndBars.bars) {
                comboLookup[bar] = new ComboIndexPair() {
                    comboCounter = countAndBars.comboCounter,
                    comboIndex = comboIndex++
                };
            }
        }

        var tracks = trackerData.Tracks;
        float uScale = trackerData.uScale;
        // 5000 is the fallback length when uScale is unset; it is kept in the data, so the end of
        // the run, the progress and the loop spacing use it too.
        if(uScale == 0f) {
            uScale = trackerData.uScale = 5000f;
        }
        // Last custom field set per prefab, used for inheritance between bars of the same prefab.
        var prefabConfigs = new Dictionary<ParametricTransform, Dictionary<FieldInfo, object>>();
        int tracksCount = tracks.Count;
        for(int iTrack = 0; iTrack < tracksCount; iTrack++) {
            Track track = tracks[iTrack];
            if(track.disabled) {
                continue;
            }
            track.EnsureConsistency();
            Bar.SortBarList(track.Bars);
            foreach (var bar in track.Bars) {
                if((curLoop < bar.minLoop || curLoop > bar.maxLoop)) {
                    continue;
                }
                var args = PlacementStream.SpawnEventArgs.Defaults;
                bar.EnsureConsistency();
                args.prefab = bar.prefab == null ? track.parametricPrefab : bar.prefab;
                // Field names resolve by reflection on the prefab's type, including non-public
                // instance fields; values come from SerializablePrimitive.Get.
                var typeConv = new CustomTypeConverter<FieldInfo, string>(
					inKey => args.prefab != null ? args.prefab.GetType().GetField(inKey, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : null
                );
                var fields = DictionarySewingMachine.Sew(bar.customFieldNames, bar.customFieldValues, typeConv, new CustomTypeConverter<object, SerializablePrimitive>(CustomFieldValueConverter));
                if(args.prefab != null) {
                    bool noCustomFields = fields == null;
                    Dictionary<FieldInfo, object> prevFields = null;
                    // Bars without custom fields inherit the field names last set for this prefab,
                    // taking each value from this bar, and leave the cache as it was. Field-less
                    // first uses store null, so nothing is inherited from them.
                    bool hasPrevFields = prefabConfigs.TryGetValue(args.prefab, out prevFields);
                    if(hasPrevFields && prevFields != null) {
                        if(fields == null) {
                            // this type of prefab has been configured before -- inherit these properties by default
                            fields = new Dictionary<FieldInfo, object>();
                        }

                        foreach (var key in prevFields.Keys) {
                            if(!fields.ContainsKey(key)) {
                                fields[key] = bar.GetCustomFieldValue(key, args.prefab);
                            }
                        }
                    }
                    prefabConfigs[args.prefab] = noCustomFields ? prevFields : fields; // cache for future inheritance
                }
                args.customFields = fields;
                args.offsetFromFloor = bar.radius;
                // A single item: u is scaled to track length, and v is shifted half a turn and
                // wrapped into [0,1), so bar v 0.2 becomes 0.7.
                if(bar.uCount <= 1 && bar.vCount <= 1) {
                    args.u = bar.u * uScale;
                    args.v = MathUtil.Wrap01(bar.v - 0.5f);
                    args.uRange = (bar.uRange) * uScale;
                    args.vRange = bar.vRange;
                    args.lowSpecOptions = bar.lowSpecOptions;
                    args.hidingChance = bar.hidingChance;
                    // args is a struct, so each AddSpawnEvent keeps its own copy even though args
                    // is reused.
                    SpawnConfig.Apply(ref args, 0f, 0f);
                    if(comboLookup.ContainsKey(bar)) {
                        var pair = comboLookup[bar];
                        args.comboCounter = pair.comboCounter;
                        args.comboIndex = pair.comboIndex;
                    } else {
                        args.comboCounter = null;
                        args.comboIndex = 0;
                    }
                    stream.AddSpawnEvent(args);
                } else {
                    // With vRange 0.25, vCount 3 and v 0.5, vSteps is 2 and the copies land at v
                    // 0.75, 0 and 0.25. With vRange 0.5 and vCount 4, vSteps stays 4, giving 0.5,
                    // 0.75, 0 and 0.25 around the full ring without a doubled endpoint.
                    float vSteps = bar.vCount;
                    if(bar.vRange < 0.5f) {
                        vSteps--; // when not spanning entire ring, sample exactly at endpoints
                    }
                    for(int iu = 0; iu < bar.uCount; iu++) {
                        // Copies span u ± uRange: u 0.5, uRange 0.1 and uCount 3 give 0.4, 0.5 and
                        // 0.6, wrapped into [0,1) before scaling.
                        var meU = MathUtil.Wrap01(bar.u + (bar.uCount > 1 ? 2f * bar.uRange * iu / (bar.uCount - 1f) - bar.uRange : 0));
                        for(int iv = 0; iv < bar.vCount; iv++) {
                            // low-spec logic
                            if (Options.Inst != null && Options.Inst.graphicSetting == GraphicSetting.Low) {
                                if (bar.lowSpecOptions == (int)LowSpecOptions.HideEven && ((iv & 1) == 0)) {
                                    continue;
                                }
                                if (bar.lowSpecOptions == (int)LowSpecOptions.HideOdd && ((iv & 1) == 1)) {
                                    continue;
                                }
                            }

                            args.u = meU * uScale;
                            args.v = MathUtil.Wrap01(bar.vCount <= 1 ? (bar.v - 0.5f) : (bar.v - 0.5f - bar.vRange + 2f * bar.vRange * iv / vSteps));
                            // A range is kept only on an axis with a single copy; otherwise it is
                            // 0, so grid copies do not widen their trigger distances.
                            args.uRange = bar.uCount <= 1 ? (bar.uRange) * uScale : 0f;
                            args.vRange = bar.vCount <= 1 ? bar.vRange : 0f;
                            args.lowSpecOptions = bar.lowSpecOptions;
                            args.hidingChance = bar.hidingChance;
                            // SpawnConfig.Apply receives the per-copy spacing: the scaled uRange
                            // over uCount and vRange over vCount.
                            SpawnConfig.Apply(ref args, bar.uRange * uScale / bar.uCount, bar.vRange / bar.vCount);
                            if(comboLookup.ContainsKey(bar)) {
                                var pair = comboLookup[bar];
                                args.comboCounter = pair.comboCounter;
                                args.comboIndex = pair.comboIndex;
                            } else {
                                args.comboCounter = null;
                                args.comboIndex = 0;
                            }
                            stream.AddSpawnEvent(args);
                        }
                    }
                }
                // Events with no prefab were still added; they do nothing when triggered. The
                // track number in the warning is 1-based.
                if(!args.prefab) {
                    Debug.LogWarning("Track #" + (iTrack+1) + " is missing prefab!");
                }
            }
        }
    }

    /// <summary>
    /// Sets the singleton and makes sure a spline exists: the assigned one, one on this object, or
    /// a newly added one.
    /// </summary>
    private void Awake() {
        Inst = this;
        Root = transform;

        if(primarySpline == null) {
            primarySpline = GetComponent<DynamicTubePath>();
            if(primarySpline == null) {
                primarySpline = gameObject.AddComponent<DynamicTubePath>();
            }
        }
    }

    /// <summary>
    /// The primary stream uses loop index 1. Jack is put on primarySpline because UpdateStreams
    /// looks up Jack's spline in mStreams.
    /// </summary>
    public void Initialize() {
        var stream = new PlacementStream(primarySpline);
        mStreams[primarySpline] = stream;
        if(trackerData != null) {
            InitStreamFromTrackerData(trackerData, stream, 1);
        }

        Jack.Inst.spline = primarySpline;
    }

    public void PreAllocate() {
        mStreams[primarySpline].PreAllocateSpawnObjects();
    }

    /// <summary>
    /// The primary stream and the progress bar only move while streams are not paused; while
    /// paused, Jack's movement goes into the primary placement offset instead.
    /// </summary>
    public void UpdateStreams() {
        float curJackU = Jack.Inst.ParametricTransform.u;
        float jackDelta = curJackU - mPrevJackU;
        if(!StreamsPaused) {
            logicalStreamU += jackDelta;
            mStreams[Jack.Inst.spline].Advance(logicalStreamU);
            if(trackerData != null) {
                HudUI.Inst.SetProgress(logicalStreamU / trackerData.uScale);
            }
        } else {
            logicalStreamUSecondary = mStreams[Jack.Inst.spline].AddPlacementOffset(jackDelta);
        }
        for (int i = subStreams.Count - 1; i >= 0; i--) {
            var subStream = subStreams[i];
            // Substream position is the primary stream's offset track position minus the
            // substream's own offset, so right after creation it sits near -startDistance and
            // counts up from there.
            float streamU = (mStreams[Jack.Inst.spline].uPlacementOffset + logicalStreamU) - subStream.uPlacementOffset + jackDelta;
            subStream.Advance(streamU);
            if(StreamsPaused) {
                // While paused, a substream is dropped once it has no pending objects and is past
                // its next event u. Once streams are unpaused, every substream moves to the dying
                // list.
                if(subStream.numPendingUnspawns <= 0 && streamU > subStream.GetNextEventU()) {
                    subStreams.RemoveAt(i);
                    if(subStream.onRemoved != null) {
                        subStream.onRemoved();
                    }
                }
            } else {
                subStreams.RemoveAt(i);
                if(subStream.onRemoved != null) {
                    subStream.onRemoved();
                }
                dyingSubStreams.Add(subStream);
            }
        }
        for (int i = dyingSubStreams.Count - 1; i >= 0; i--) {
            var subStream = dyingSubStreams[i];
            // Dying substreams only move their despawn cursor, so objects leave by distance but
            // nothing new spawns; they are dropped once no objects are pending.
            subStream.AddPlacementOffset(jackDelta);
            if(subStream.numPendingUnspawns <= 0) {
                dyingSubStreams.RemoveAt(i);
            }
        }
        mPrevJackU = curJackU;

        if(trackerData != null && !StreamsPaused) {
            // The run ends when the logical distance reaches the track length, which is only
            // checked while streams are not paused.
            if(logicalStreamU >= trackerData.uScale) {
                GameFlowMgr.Inst.EndGame(true); // track has ended
            }
        }
    }

    void OnDestroy() {
        // Clears the singleton so that nothing reaches a destroyed manager.
        Inst = null;
    }
}
