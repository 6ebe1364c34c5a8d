using UnityEngine;

/// <summary>
/// The ink splashes on the screen from the squid's ink shots. An ink bullet that hits the player
/// dies and spawns its spawnOnDeath, splashPrefab; each such spawn shows one splash for a while.
/// </summary>
public class InkSplashFX : MonoBehaviour
{
    public static InkSplashFX Inst;

    public ParametricTransform splashPrefab; // the ink bullets' spawnOnDeath
    public Renderer[] splashes; // screen splashes, shown one per hit
    public float duration = 3.0f; // seconds a splash stays on screen

    private float[] mTimeLeft;

    void Awake()
    {
        Inst = this;
        mTimeLeft = new float[splashes.Length];
    }

    void Start()
    {
        SpawnMgr.Inst.onWillSpawn += OnWillSpawn;
        Clear();
    }

    void OnDestroy()
    {
        if (SpawnMgr.Inst != null)
        {
            SpawnMgr.Inst.onWillSpawn -= OnWillSpawn;
        }
    }

    private void OnWillSpawn(ParametricTransform item)
    {
        // While spawned, an item's next is its prefab. The marker is only a signal and goes
        // straight back to the pool.
        if (item.next != splashPrefab)
        {
            return;
        }
        SpawnMgr.Inst.Unspawn(item);

        // A hidden splash has no time left, so it is taken first; with all shown, the oldest goes.
        int pick = 0;
        for (int i = 1; i < splashes.Length; ++i)
        {
            if (mTimeLeft[i] < mTimeLeft[pick])
            {
                pick = i;
            }
        }
        mTimeLeft[pick] = duration;
        splashes[pick].enabled = true;
    }

    void Update()
    {
        for (int i = 0; i < splashes.Length; ++i)
        {
            if (mTimeLeft[i] > 0.0f)
            {
                mTimeLeft[i] -= UpdateMgr.Inst.deltaTime;
                splashes[i].enabled = mTimeLeft[i] > 0.0f;
            }
        }
    }

    public void Clear()
    {
        for (int i = 0; i < splashes.Length; ++i)
        {
            mTimeLeft[i] = 0.0f;
            splashes[i].enabled = false;
        }
    }
}
