using Framework;
using UnityEngine;
using UnityEngine.UI;

public class UIHitmark : MonoBehaviour
{

    public Text m_Text;

    private Vector3 m_Direction = Vector3.zero;
    // How long the hitmark will be displayed
    private float m_Lifetime = 2;
    // How quickly it'll fly to the sky
    public AnimationCurve m_SpeedCurve = new AnimationCurve(new Keyframe(0, 5), new Keyframe(1, 0));
    // the rate at which it will disappear
    public AnimationCurve m_AlphaCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.9f, 1), new Keyframe(1, 0)); // set in code so we are sure what the total lifetime is
    public AnimationCurve m_YVelocityCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 0), new Keyframe(1, 1));
    private float m_TotalLifetime = 2; // used to setup our animCurves

    [Range(0, 180)]
    public float m_ConeAngle = 40;



    // Use this for initialization
    void Start()
    {

        UIHelpers.BillBoard(transform);
    }

    // Update is called once per frame
    void Update()
    {
        // Returning before the countdown freezes both lifetime and motion while paused.
        if (GameCoreClient.IsGamePaused())
        {
            return;
        }

        var deltaTime = Time.deltaTime;

        m_Lifetime -= deltaTime;
        // Clamping before Destroy keeps the normalized time from passing 1 in this last frame.
        if (m_Lifetime <= 0)
        {
            m_Lifetime = 0;
            Destroy(this.gameObject);
            return;
        }

        UIHelpers.BillBoard(transform);

        // Runs from 0 at spawn to 1 at expiry, e.g. lifetime 1.5 left of 2 gives 0.25, so all
        // curves share one time axis.
        var normalizedTime = 1 - UIHelpers.Remap(m_Lifetime, 0, m_TotalLifetime, 0, 1);


        var alpha = m_AlphaCurve.Evaluate(normalizedTime);

        var color = m_Text.color;
        color.a = alpha;
        m_Text.color = color;


        var speed = m_SpeedCurve.Evaluate(normalizedTime);

        // Negated so the number sinks; stays still until 0.3 of its life, then drops up to one
        // unit per second.
        var velocity = -m_YVelocityCurve.Evaluate(normalizedTime);

        transform.position += (m_Direction*speed*deltaTime) + Vector3.up*velocity*deltaTime;

    }

    public void Init(UIHitMarkManager.HitmarkType Type, Vector3 dir, float lifetime, int damage, string _Text = null)
    {
        if(_Text.IsNullOrEmpty()) {
            if(Type == UIHitMarkManager.HitmarkType.XP)
            {
                m_Text.text = "+"+damage.ToString()+" xp";
            }
            else
            { 
                m_Text.text = damage.ToString();
            }
        }
        else {
            m_Text.text = _Text;
        }
        
        // Random yaw within plus or minus half the cone, e.g. 40 gives -20 to 20 degrees.
        Quaternion rotOffset = Quaternion.Euler(0, RandomNumber.Range(-m_ConeAngle * 0.5f, m_ConeAngle * 0.5f),0);

        m_Direction = rotOffset * dir;

        // Both are set together so normalized time starts at 0 for any lifetime passed in.
        m_TotalLifetime = m_Lifetime = lifetime;
    }
}
