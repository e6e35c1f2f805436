/*
 * Layers procedural hit reactions onto a character's bones after animation. Create allocates the
 * containers. Initialise then builds one BoneEntry per bone listed in the race's hit-react config,
 * and does this only once. SetHitReact gives the bones stored under keys 0, 1 and 2 random target
 * rotations. LateUpdate eases each bone toward its target, scaled by an application curve
 * evaluated over the reaction's elapsed time. Create must run before Initialise, and Initialise
 * before LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HitReactHandler
{
    [Serializable]
    public class BoneEntry
    {
        private HitReactHandlerConfig.Bone m_BoneConfig;

        public Transform m_BoneTransform;
        public Vector3 m_LastAppliedRotation;
        public Vector3 m_CurrentRotation;
        public Vector3 m_DestinationRotation;
        public Timer m_Duration;
        public float m_Scalar = 1.0f;

        public BoneEntry(GameObject _GameObject, HitReactHandlerConfig.Bone BoneConfig)
        {
            m_BoneConfig = BoneConfig;

            m_CurrentRotation = Vector3.zero;
            m_DestinationRotation = Vector3.zero;
            m_LastAppliedRotation = Vector3.zero;
            m_Duration = new Timer();

            m_BoneTransform = BoneTransform.GetBoneTransform(BoneConfig.bone, _GameObject);
        }

        public void SetDestinationRotation(Vector3 Eulers, float Scalar, float Duration)
        {
            // A new hit arriving within 0.4 s of the current reaction's start is ignored, so rapid
            // hits don't keep restarting it.
            if (m_Duration.IsRunning() && m_Duration.ElapsedTime(true) < 0.4f)
            {
                return;
            }

            // Starting from the last applied rotation makes a new reaction continue from the
            // current offset instead of snapping back to zero.
            m_CurrentRotation = m_LastAppliedRotation;
            m_DestinationRotation = Eulers;
            m_Scalar = Scalar;
            m_Duration.Start(Duration, false);
        }

        public void Update(AnimationCurve ApplicationCurve)
        {
            if(m_Duration.IsStopped())
            {
                return;
            }

            if(m_Duration.IsFinished())
            {
                m_Duration.Stop();
                return;
            }

            // The current rotation chases the destination at a frame-compensated rate of 15.
            // Separately, the curve sampled at the elapsed time sets the overall strength.
            m_CurrentRotation = Vector3.Lerp(m_CurrentRotation, m_DestinationRotation, Framework.FloatExt.FrameCompensatedInterpRate(15f));

            float applicationRate = ApplicationCurve.Evaluate(m_Duration.ElapsedTime(true));

            Vector3 result = Framework.Vector3Ext.ConstrainSignedAngle(m_CurrentRotation) * applicationRate * m_Scalar;
            // Per-axis weights from the bone config scale or cancel individual axes.
            result.Scale(m_BoneConfig.axisWeights);

            m_LastAppliedRotation = result;
            
            // The offset is added in local space on top of the bone's pose each LateUpdate.
            m_BoneTransform.Rotate(result, Space.Self);
        }
    }

    private List<BoneEntry> m_Bones;
    private Dictionary<int, BoneEntry> m_LookUp;

    private HitReactHandlerConfig m_HitReactHandlerConfig;

    public void Create(ControllableCharacterBase Character)
    {
        m_LookUp = new Dictionary<int, BoneEntry>(8);
        m_Bones = new List<BoneEntry>(8);
    }

    public void Initialise(ControllableCharacterBase Character)
    {
        // A list that is already populated means the bones were built before, so repeat calls do
        // nothing.
        if (m_Bones.Count > 0)
        {
            return;
        }

        m_HitReactHandlerConfig = Character.m_RaceConfig.hitReactHandler;

        foreach(HitReactHandlerConfig.Bone bone in m_HitReactHandlerConfig.bones)
        {
            BoneEntry LookAtBone = new BoneEntry(Character.gameObject, bone);
            m_Bones.Add(LookAtBone);
            // Dictionary.Add throws if the config lists the same bone twice.
            m_LookUp.Add((int)bone.bone, LookAtBone);
        }
    }

	public void OnDisable()
	{
		// Stopping the timers keeps a re-enabled character from resuming an old reaction.
		for (int i = 0, c = m_Bones.Count; i < c; i++)
		{
			m_Bones[i].m_Duration.Stop();
		}
	}

	public void LateUpdate()
    {
        CharacterCurveEntry characterCurveEntry = GameCore.CharacterDatabase.GetCurve(m_HitReactHandlerConfig.m_ApplicationCurve);

        // Without a curve entry, no bone is updated this frame.
        if(characterCurveEntry == null)
        {
            return;
        }

		for (int i = 0, c = m_Bones.Count; i < c; i++)
		{
            m_Bones[i].Update(characterCurveEntry.m_Curve);
        }
    }

    public void SetHitReact()
    {
        BoneEntry bone;
        // TryGetValue leaves bone null for a missing key, so unconfigured bones are skipped. The
        // third bone gets a shallower pitch, a wider yaw and a 0.75 scalar.
        m_LookUp.TryGetValue(0, out bone);
        if(bone != null)
        {
            bone.SetDestinationRotation(new Vector3(RandomNumber.Range(-30.0f, -10.0f), RandomNumber.Range(-15.0f, 15.0f), 0.0f), 1.0f, 1.0f);
        }
		m_LookUp.TryGetValue(1, out bone);
		if (bone != null)
		{
			bone.SetDestinationRotation(new Vector3(RandomNumber.Range(-30.0f, -10.0f), RandomNumber.Range(-15.0f, 15.0f), 0.0f), 1.0f, 1.0f);
		}
		m_LookUp.TryGetValue(2, out bone);
		if (bone != null)
		{
			bone.SetDestinationRotation(new Vector3(RandomNumber.Range(-15.0f, -10.0f), RandomNumber.Range(-20.0f, 20.0f), 0.0f), 0.75f, 1.0f);
		}
	}
}
