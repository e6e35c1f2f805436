/*
 * Finds skeleton bones by name and yaws them toward a target angle. BoneTransform maps each Bone
 * value to a child transform, using exact names except for the head. BoneRotater reads the bone
 * list from the character's race config once. Each LateUpdate it slerps a current rotation toward
 * the destination and turns every listed bone about world up.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;

public static class BoneTransform
{
    public enum Bone
    {
        Spine,
        Chest,
        Head,
        Root
    }

    /// <summary>
    /// Spine, Chest and Root need an exact child name, while Head only needs the name to contain
    /// the neck fragment. Any other value returns null.
    /// </summary>
    public static Transform GetBoneTransform( Bone _Bone, GameObject _GameObject )
    {
        switch( _Bone )
        {
            case Bone.Root:
                return _GameObject.FindChildTransformByName( "T_SH_ROOTJ", true );

            case Bone.Spine:
                return _GameObject.FindChildTransformByName( "T_SH_Spine01J1", true );

            case Bone.Chest:
                return _GameObject.FindChildTransformByName( "T_SH_Spine01JTop", true );

            case Bone.Head:
                return _GameObject.FindChildTransformContaining( "T_SH_Neck01", true );
        }

        return null;
    }
}

[System.Serializable]
public class BoneRotater
{
    [System.Serializable]
    public class BoneEntry
    {
        public BoneRotaterConfig.Bone   m_BoneConfig;
        public Transform                m_BoneTransform;
    };

    private BoneRotaterConfig   m_BoneRotaterConfig;

    private Quaternion          m_CurrentRotation;
    private Quaternion          m_DestinationRotation;

    private List<BoneEntry>     m_Bones;

    public void Create( ControllableCharacterBase _Character ) 
    {
        // Only allocates the list; Initialise must run afterwards to fill it.
        m_Bones = new List<BoneEntry>( 4 * 2 );
    }

    public void Initialise( ControllableCharacterBase _Character ) 
    {
        // A non-empty list means the bones were already gathered, so repeated calls add no
        // duplicates.
        if( m_Bones.Count > 0 )
        {
            return;
        }

        m_BoneRotaterConfig = _Character.m_RaceConfig.boneRotater;
        foreach( BoneRotaterConfig.Bone _Bone in m_BoneRotaterConfig.bones )
        {
            BoneEntry _Entry = new BoneEntry();
            _Entry.m_BoneConfig = _Bone;
            _Entry.m_BoneTransform = BoneTransform.GetBoneTransform( _Bone.bone, _Character.gameObject );
            m_Bones.Add( _Entry );
        }
    }

    public void OnEnable()
    {
        // Starting both rotations at identity means the first frames blend from no twist.
        m_DestinationRotation = m_CurrentRotation = Quaternion.identity;
    }

    public void SetDestinationRotation( Vector3 EulerAngles )
    {
        m_DestinationRotation = Quaternion.Euler( EulerAngles );
    }

    public void LateUpdate()
    {
        // The blend rate is converted per frame, so the slerp step follows the frame time.
        m_CurrentRotation = Quaternion.Slerp( m_CurrentRotation, m_DestinationRotation, m_BoneRotaterConfig.blendRate.FrameCompensatedInterpRate() );

        // Only the yaw is used below. For example, a constrained yaw of 40, scalar 0.5 and bone
        // weight 0.5 turns that bone by 10 degrees.
        Vector3 _Euler = m_CurrentRotation.eulerAngles.ConstrainSignedAngle() * m_BoneRotaterConfig.scalar;

        int _Count = m_Bones.Count;
        for( int i = 0; i < _Count; ++i )
        {
            // Rotate adds to the bone's rotation in world space on top of the pose it already has
            // this frame.
            m_Bones[ i ].m_BoneTransform.Rotate( Vector3.up, _Euler.y * m_Bones[ i ].m_BoneConfig.weight, Space.World );
        }
    }
}
