/*
 * Controls one pop-up slime target: its animation events, spawn and despawn timing, colour and
 * score. On first enable, each controller clip gets an AnimStartCallBack event at time 0 carrying
 * its clip index, plus any configured events, so m_CurrentAnim tracks whichever clip last started.
 * Update runs the timers from that state: a Dead slime respawns after the respawn delay, and an
 * Idle slime despawns after a delay that depends on its colour. Colours come from a shuffled
 * 16-entry table advanced by SetMaterial, and KillSlime reports whether the slime was hittable
 * when an attack landed.
 */
using UnityEngine;


public class SlimeController : MonoBehaviour
{
    /// <summary>
    /// Static, so it applies to every slime. A toggle only takes effect at each slime's next
    /// enable.
    /// </summary>
    static bool ShowCollisionBubbles = false;

    public WackaMoleGame m_GameController;
    Animator m_animator;

    AnimIndex m_CurrentAnim= AnimIndex.Idle;

    [System.Serializable]
    public class AnimEventData
    {
        public AnimIndex AnimIndex;
        public AnimEvent[] events;
    }

    [System.Serializable]
    public class AnimEvent
    {
        public string func;
        public float time;
    };

    public AnimEventData[] m_AnimData;
    public GameObject m_ColliderObj;
    bool isHittable = false;

    public Material[] m_Materials;
    public SkinnedMeshRenderer meshrenderer;


    int SlimeColourIndex = 0;
    float m_RespawnTimer = 5.0f;
    float m_DespawnTimer = 5.0f;
    int m_SpawnIndex = 0;
    /// <summary>
    /// Weighted colour deck: nine entries of colour 3, three of 0, two of 2 and two of 1.
    /// ShuffleSpawns reorders it and SetMaterial steps through it.
    /// </summary>
    int[] m_SpawnInfo = new int[16] { 3, 3, 3, 3, 3, 3, 3, 3, 3, 0, 0, 0, 2, 2, 1, 1 };

    public enum AnimIndex
    {
        Idle = 0,
        IdleExtra = 1,
        Death = 2,
        Spawn = 3,
        DeSpawn = 4,
        Dead = 5,
    }

    [Expose("MiniGame")]
    public static void ToggleCollisionBubbles()
    {
        ShowCollisionBubbles = !ShowCollisionBubbles;
    }

    public void PlayAnim(string name, float blendtime)
    {
        if (m_animator != null)
        {
            m_animator.CrossFadeInFixedTime(name, blendtime);
        }
    }

    public void Start()
    {
        ShuffleSpawns();
    }

    public void RemoveAnimationEvents()
    {
        if (m_animator != null)
        {
            AnimationClip[] AnimClips = m_animator.runtimeAnimatorController.animationClips;
            for (int clipIndex = 0; clipIndex < AnimClips.Length; clipIndex++)
            {
                Debug.Log("Removing Events");
                AnimClips[clipIndex].events = null;
            }
        }
    }

    public void OnEnable()
    {
        if (m_ColliderObj != null)
        {
            MeshRenderer MR = m_ColliderObj.GetComponent<MeshRenderer>();
            if (MR != null)
            {
                MR.enabled = ShowCollisionBubbles;
            }
        }

        isHittable = false;

        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
            AnimationClip[] AnimClips = m_animator.runtimeAnimatorController.animationClips;
            for (int clipIndex = 0; clipIndex < AnimClips.Length; clipIndex++)
            {
                Debug.Log(AnimClips[clipIndex].name);
                AnimationEvent[] eventdata = CreateAnimationEvents(clipIndex);
                if (eventdata != null)
                {
                    AnimClips[clipIndex].events = eventdata;
                }
            }
        }

        SetRespawnTimer();
        SetDespawnTimer();

    }

    private AnimationEvent[] CreateAnimationEvents(int ClipIndex)
    {
        AnimationEvent[] AnimEvents = null;
        int AnimStartNumEvents = 1;  // allways an AnimStartEvent
        int numevents = 0;
        // With no data entries, each clip gets only the start event. With any entries, m_AnimData
        // needs one for every clip, in the controller's clip order.
        if (m_AnimData.Length > 0)
        {
            numevents = m_AnimData[ClipIndex].events.Length;   // specials from the data set
        }

        AnimEvents = new AnimationEvent[AnimStartNumEvents + numevents]; // AnimStart event plus specials
        AnimEvents[0] = CreateAnimStartEvent(ClipIndex);

        if (numevents > 0)
        {

            for (int i = 0; i < numevents; i++)
            {
                AnimationEvent eventitem = new AnimationEvent();
                eventitem.functionName = m_AnimData[ClipIndex].events[i].func;
                eventitem.time = m_AnimData[ClipIndex].events[i].time;
                // Custom events carry the clip index, just like the start event.
                eventitem.intParameter = ClipIndex;

                AnimEvents[i + 1] = eventitem;
            }
        }
        return AnimEvents;
    }

    private AnimationEvent CreateAnimStartEvent(int ClipIndex)
    {
        AnimationEvent AnimStart = new AnimationEvent();

        AnimStart.functionName = "AnimStartCallBack";
        AnimStart.time = 0.0f;
        AnimStart.intParameter = ClipIndex;

        return AnimStart;
    }

    public void AnimStartCallBack(int index)
    {
        m_CurrentAnim = (AnimIndex)index;
    }

    public void Update()
    {
        if (!WackaMoleGame.IsPaused)
        {
            ShatLogic();
        }
    }

    public void SetRespawnTimer()
    {
        m_RespawnTimer = m_GameController.GetRespawnTimer();
    }

    public void SetDespawnTimer()
    {
        m_DespawnTimer = m_GameController.GetDespawnTimer(SlimeColourIndex);
    }

    public void ForceDespawn()
    {
        if (m_CurrentAnim != AnimIndex.Dead)
        {
            PlayAnim("Despawn", 0.1f);
        }
        ShuffleSpawns();
    }

    public void ShatLogic()
    {
        if (m_CurrentAnim == AnimIndex.Dead)
        {
            // The respawn and despawn timers only run while the matching clip is current, so time
            // spent in other clips does not count.
            m_RespawnTimer -= Time.deltaTime;
            if (m_RespawnTimer < 0.0f)
            {
                SetRespawnTimer();
                PlayAnim("Spawn", 0.0f);
            }
        }

        if (m_CurrentAnim == AnimIndex.Idle)
        {
            m_DespawnTimer -= Time.deltaTime;
            if (m_DespawnTimer < 0.0f)
            {
                // Holding the timer at zero means Despawn is requested again every frame until a
                // clip other than Idle starts.
                m_DespawnTimer = 0.0f;
                PlayAnim("Despawn", 0.1f);
            }
        }

    }

    public void ShowCollider()
    {
        UIHelpers.ShowGameObject(m_ColliderObj, true);
        isHittable = true;
    }

    public void HideCollider()
    {
        UIHelpers.ShowGameObject(m_ColliderObj, false);
        isHittable = false;
    }

    /// <summary>
    /// Colour 1 is the only penalty; any index outside 0 to 3 scores nothing.
    /// </summary>
    public int GetSlimeScore()
    {
        if (SlimeColourIndex == 0)
        {
            return 250;
        }
        else if (SlimeColourIndex == 1)
        {
            return -500;
        }
        else if (SlimeColourIndex == 2)
        {
            return 500;
        }
        else if (SlimeColourIndex == 3)
        {
            return 100;
        }

        return 0;
    }

    public void SetMaterial()
    {
        m_SpawnIndex++;
        // Wraps the index over the 16-entry table: 15 + 1 = 16, and 16 & 0x0F is 0. The despawn
        // timer is reset afterwards because its length depends on the new colour.
        m_SpawnIndex = m_SpawnIndex & 0x0F;
        SlimeColourIndex = m_SpawnInfo[m_SpawnIndex];
        meshrenderer.material = m_Materials[SlimeColourIndex];
        SetDespawnTimer();
    }

    public int GetSlimeColourIndex()
    {
        return SlimeColourIndex;
    }

    public bool KillSlime()
    {
        // Clearing isHittable means a slime scores only once per exposure; ShowCollider must run
        // again before the next hit.
        if (isHittable)
        {
            PlayAnim("Hit", 0.0f);
            isHittable = false;
            return true;
        }

        return false;
    }

    public void ShuffleSpawns()
    {
        ShuffleArray<int>(m_SpawnInfo);
    }

    public static void ShuffleArray<T>(T[] arr1)
    {
        // Fisher–Yates shuffle. The integer Random.Range excludes its upper bound, so i + 1 lets
        // slot i keep its own value; with 16 entries the first pick is from 0 to 15.
        for (int i = arr1.Length - 1; i > 0; i--)
        {
            int randomIndex = Random.Range(0, i + 1);
            T temp = arr1[i];
            arr1[i] = arr1[randomIndex];
            arr1[randomIndex] = temp;
        }
    }

    public void SpawnFast()
    {
        float min = 0.2f;
        float max = 0.4f;

        // Uses the float Random.Range, so any value from 0.2 to 0.4 seconds can come out.
        m_RespawnTimer = Random.Range(min, max);
        m_DespawnTimer = Random.Range(3.0f, 4.0f);
    }
}
