/*
 * Mirrors a character's pose left to right each time HandleMirroring runs. Setup scans the
 * skeleton for bones whose names start with T_SH_. It pairs each left bone, marked by 'l' after
 * the prefix, with the bone of the same name using 'r'; other bones are kept as unpaired centre
 * bones. Paired bones swap reflected rotations, and optionally negated-x positions, while centre
 * bones are reflected in place.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;

[System.Serializable]
public class MirrorInfo
{
    public bool         m_HasTranslation;
    public bool         m_HasOpposite;
    public Transform    m_Bone;
    public Transform    m_OppositeBone;

    public MirrorInfo( bool HasTranslation, Transform Bone, Transform OppositeBone )
    {
        m_HasTranslation = HasTranslation;
        m_Bone = Bone;
        m_OppositeBone = OppositeBone;

        // Null opposite marks a centre bone that is reflected in place instead of swapped.
        m_HasOpposite = m_OppositeBone != null;
    }
}

[System.Serializable]
public class CharacterAnimationMirrorHandler
{
    private     GameObject                  m_GameObject; 
    private     MirrorInfo[]                m_MirrorInfoArray;

    public void SetupMirrorInfo( GameObject _GameObject )
    {
        m_GameObject = _GameObject;

        List< MirrorInfo > _MirrorInfoList = new List< MirrorInfo >( 2 * 32 );

        Transform[] _Transforms = m_GameObject.GetComponentsInChildren< Transform >();
        foreach( Transform _Transform in _Transforms )
        {
            // T_SH
            if( _Transform.name.StartsWith( "T_SH_" ) )
            {
                // T_SH_R
                if( _Transform.name.StartsWith( "T_SH_Reference" ) )
                {
                    // DONT BOTHER WITH THIS
                    continue;
                }

                // 5th = R 
                char[] _Name = _Transform.name.ToCharArray();
                // Index 5 is the first character after T_SH_. Right bones are skipped because they
                // are reached through their left partner.
                if( _Name[ 5 ] == 'r' )
                {
                    // DONT BOTHER - ALREADY SET AS AN OPPOSITE BONE OF ANOTHER
                    continue;
                }

                if( _Name[ 5 ] == 'l' )
                {
                    // For example, T_SH_lHand becomes T_SH_rHand, which is then searched for among
                    // all transforms.
                    _Name[ 5 ] = 'r';
                    string _Opposite = new string( _Name );

                    // If no right partner exists, the left bone is dropped entirely; it does not
                    // fall through to the centre-bone branch.
                    foreach( Transform _OppositeBone in _Transforms )
                    {
                        if( _OppositeBone.name.Equals( _Opposite ) )
                        {
                            // Positions are swapped only for attachment bones and the first spine
                            // bone; other pairs swap rotation only.
                            _MirrorInfoList.Add( new MirrorInfo( _Transform.name.Contains( "Attachment" ) || 
                                                                _Transform.name.Equals( "T_SH_Spine01J1" ), _Transform, _OppositeBone ) );

                            break;
                        }
                    }
                }
                else
                {
                    // Only root and camera bones among the centre bones get their position
                    // mirrored.
                    _MirrorInfoList.Add( new MirrorInfo( _Transform.name.StartsWith( "T_SH_ROOT" ) || _Transform.name.Contains( "Camera" ), _Transform, null ) );
                }
            }
        }

        m_MirrorInfoArray = _MirrorInfoList.ToArray();
    }

    private Quaternion MirrorRotationAcrossXZ( Quaternion Q1 )
    {
        // Negating y and z reflects the rotation in the same way the x negation reflects positions
        // below.
        Q1.y = -Q1.y;
        Q1.z = -Q1.z;

        return Q1;
    }

    public void HandleMirroring()
    {
        foreach( MirrorInfo _Info in m_MirrorInfoArray )
        {
            if( _Info.m_HasOpposite )
            {
                // The left rotation is saved first so the swap uses both original values.
                Quaternion _LocalRotation = _Info.m_Bone.localRotation;
                _Info.m_Bone.localRotation = MirrorRotationAcrossXZ( _Info.m_OppositeBone.localRotation );
                _Info.m_OppositeBone.localRotation = MirrorRotationAcrossXZ( _LocalRotation );

                if( _Info.m_HasTranslation )
                {
                    Vector3 _LocalPosition = _Info.m_Bone.localPosition;
                    _Info.m_Bone.localPosition = _Info.m_OppositeBone.localPosition.WithX( -_Info.m_OppositeBone.localPosition.x );
                    _Info.m_OppositeBone.localPosition = _LocalPosition.WithX( -_LocalPosition.x );
                }
            }
            else
            {
                if( _Info.m_HasTranslation )
                {
                    _Info.m_Bone.localPosition = _Info.m_Bone.localPosition.WithX( -_Info.m_Bone.localPosition.x );
                }

                _Info.m_Bone.localRotation = MirrorRotationAcrossXZ( _Info.m_Bone.localRotation );
            }
        }
    }
}
