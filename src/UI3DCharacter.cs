/*
 * Shows a character model in the UI, built from the character database, and rebuilds it whenever
 * the component is enabled. The model is drawn either through a UI3DCamera component or into a
 * render texture shown by a RawImage. Dragging can spin the model about the world Y axis; once the
 * drag stops, Update eases it back to a fixed yaw. An idle timer is stored here so
 * UI3DCharacterIdleController can read and reset it, and SetupAnimation resets it whenever a
 * forced animation is applied.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(RectTransform))]
public class UI3DCharacter : MonoBehaviour, IDragHandler
{
    [Character]
    public int CharacterDatabaseID;

    public UICamera cam;

    public enum ForceAnim
    {
        Default,
        Spawn,
        Idle,
        UIM1HAttach,
        UIM2HWGAttach,
        UIR2HAttach,
        UIShieldAttach,
        UIBackAttach
    };

    public ForceAnim m_anim;

    public bool RenderToTexture;

    public Material m_Skybox;

    public bool m_DragToRotate;

    [GameAssetAttribute]
	public int[] m_ExtraObjects;

    /// <summary>
    /// Degrees of yaw per full screen width of horizontal drag. It is negative, so the model turns
    /// against the drag direction.
    /// </summary>
    private const float dragspeed = -500.0f;

    public enum UICamera
    {
        /// <summary>
        /// Passed to the instantiate helper as -1; this is also the only choice that applies the
        /// custom skybox.
        /// </summary>
        UseCameraBone = -1,
        Cam0,
        Cam1,
        Cam2,
        Cam3,
        Cam4,
        Cam5,
        cam6,
        cam7,
        cam8,
        cam9
    };

    private RenderTexture m_rendertexture;

    private GameObject m_object;

    /// <summary>
    /// Seconds left before the spin-back; each drag resets it to 5, and the last second is used for
    /// easing.
    /// </summary>
    private float m_dragtime = 0;
    private float startrot = 0;
    private float endrot = 0;
    private bool dospinback = false;

    public Color BackgroundColor = new Color(1f, 1f, 1f, 0f);

    public bool DiffuseShader = true;

    public Color m_SkyboxColour = new Color(1f, 1f, 1f, 0f);

    float m_idleextratimer = 10;

    public void OnEnable()

    {
        Refresh();
    }

    /// <summary>
    /// Example: a drag of 10% of the screen width to the right gives 0.1 * -500 = -50 degrees of
    /// world-space yaw. Any horizontal movement also restarts the spin-back countdown.
    /// </summary>
    public void OnDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        if (m_DragToRotate)
        {
            UICharacterControl control = GetUIController();

            if (control != null)
            {
                Vector3 newcamrot = Vector3.zero;
                if (data.delta.x != 0)
                {
                    newcamrot.y = (float)(data.delta.x / Screen.width) * dragspeed;
                    m_dragtime = 5;
                    dospinback = true;
                }
                control.transform.Rotate(newcamrot, Space.World);
            }
        }
    }


    public void Update()
    {
        if (m_DragToRotate)
        {
            if (Application.isPlaying)
            {
                // The yaw is lerped from endrot toward the current yaw with m_dragtime as t.
                // Because t falls from 1 to 0 over the final second, the model reaches endrot when
                // the timer reaches 0. endrot is never assigned here, so it stays 0.
                if (dospinback)
                {
                    m_dragtime -= Time.deltaTime;
                    if (m_dragtime < 0) m_dragtime = 0;
                    if (m_dragtime <= 1)
                    {
                        UICharacterControl control = GetUIController();
                        if (control != null)
                        {
                            startrot = control.transform.localRotation.eulerAngles.y;
                            float perc = Mathf.LerpAngle(endrot, startrot, m_dragtime);


                            Quaternion newRotation = Quaternion.Euler(0, perc, 0);

                            control.transform.localRotation = newRotation;
                        }
                    }
                    if (m_dragtime <= 0)
                    {
                        dospinback = false;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Undoes the display setup: hides the RawImage, removes the UI3DCamera when rendering to
    /// texture, and detaches the target texture from the model's camera.
    /// </summary>
    private void Cleanup()
    {
        RawImage image = GetComponent<RawImage>();
        if (image != null)
            image.enabled = false;

        if (RenderToTexture)
        {
            UI3DCamera cam = this.gameObject.GetComponent<UI3DCamera>();
            if (cam != null)
            {
                Destroy(cam);
            }

        }
        GameObject camGO = m_object.FindChildGameObjectByName("Camera", true);
        if (camGO != null)
        {
            Camera camera = camGO.GetComponent<Camera>();
            camera.targetTexture = null;
        }
    }

    /// <summary>
    /// Always destroys the previous instance first, so each call rebuilds the model. If the object
    /// is inactive in the hierarchy, nothing is created.
    /// </summary>
    public void Refresh()
    {
        if (m_object != null)
        {
            DestroyImmediate(m_object);
            m_object = null;
        }

        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        m_object = UIHelpers.InstantiateUICharacter(CharacterDatabaseID, (int)cam, DiffuseShader, m_ExtraObjects);
        if (m_object == null)
        {
            return;
        }

        m_object.transform.parent = GameCoreClient.InstancedObjectRoot;
        // DontSave keeps the spawned model out of saved scenes.
        m_object.hideFlags = HideFlags.DontSave;

        GameObject camGO = m_object.FindChildGameObjectByName("Camera", true);
        Camera camera = camGO != null ? camGO.GetComponent<Camera>() : null;

        if (!RenderToTexture)
        {
            UI3DCamera cam = this.gameObject.GetComponent<UI3DCamera>();
            if (cam == null)
                cam = this.gameObject.AddComponent<UI3DCamera>();

            if (camGO != null)
                cam.m_camera = camera;

            cam.enabled = true;
        }
        else if (camera != null)
        {
            camera.clearFlags = CameraClearFlags.Color;
            camera.backgroundColor = BackgroundColor;
            camera.rect = new Rect(0, 0, 1, 1);

            // The 256x256 texture with a 32-bit depth buffer is created once and reused by later
            // refreshes.
            if (m_rendertexture == null)
                m_rendertexture = new RenderTexture(256, 256, 32, RenderTextureFormat.ARGB32);

            camera.targetTexture = m_rendertexture;

            RawImage image = GetComponent<RawImage>();
            if (image == null)
                image = gameObject.AddComponent<RawImage>();
            image.enabled = true;

            image.texture = m_rendertexture;
        }

        if (cam == UICamera.UseCameraBone)
        {
            if (m_Skybox != null)
            {
                // The material is copied before tinting so the assigned asset is not changed.
                // RenderSettings.skybox is global, so the tint applies to the whole scene.
                Material skybox = new Material(m_Skybox);
                skybox.SetColor("_Tint", m_SkyboxColour);
                RenderSettings.skybox = skybox;

                if (camera != null)
                    camera.clearFlags = CameraClearFlags.Skybox;
            }
        }


        SetupAnimation();
    }

    public UICharacterControl GetUIController()
    {
        if (m_object == null)
        {
            return null;
        }

        return m_object.GetComponentInChildren<UICharacterControl>();
    }

    /// <summary>
    /// Plays the chosen clip with no blend; Default plays nothing. The idle-extra timer is reset to
    /// 10 seconds in every case.
    /// </summary>
    public void SetupAnimation()
    {
        if (m_anim != ForceAnim.Default)
        {
            if (m_anim == ForceAnim.Idle)
            {
                PlayAnim("Idle", 0);
            }
            if (m_anim == ForceAnim.Spawn)
            {
                PlayAnim("UI Spawn", 0);
            }
            if (m_anim == ForceAnim.UIM1HAttach)
            {
                PlayAnim("UI M1H Attach", 0);
            }
            if (m_anim == ForceAnim.UIM2HWGAttach)
            {
                PlayAnim("UI M2HWG Attach", 0);
            }
            if (m_anim == ForceAnim.UIR2HAttach)
            {
                PlayAnim("UI R2H Attach", 0);
            }
            if (m_anim == ForceAnim.UIShieldAttach)
            {
                PlayAnim("UI Shield Attach", 0);
            }
            if (m_anim == ForceAnim.UIBackAttach)
            {
                PlayAnim("UI Back Attach", 0);
            }
        }
        m_idleextratimer = 10;
    }

    public void PlayAnim(string anim, float transitionDuration)
    {

        UICharacterControl ctrl = GetUIController();
        if (ctrl != null)
        {
            ctrl.ForcePlayAnim(anim, transitionDuration);
        }
    }

    public float GetIdleExtraTimer()
    {
        return m_idleextratimer;
    }

    public void SetIdleExtraTimer(float time)
    {
        m_idleextratimer = time;
    }

    /// <summary>
    /// The model exists only while the component is enabled; OnEnable rebuilds it through Refresh.
    /// </summary>
    public void OnDisable()
    {
        if (m_object != null)
        {
            DestroyImmediate(m_object);
            m_object = null;
        }
    }
}
