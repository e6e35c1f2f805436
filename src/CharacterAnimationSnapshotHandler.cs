/*
 * Captures the local pose of T_SH_ bones and then fades from that frozen pose to the current pose
 * over a short time. Bones under a Spine01J ancestor form the upper-body set, and the rest form
 * the lower-body set, so each half can be snapshotted separately. Snapshot records the pose and
 * starts the blend. Each HandleSnapshotBlending call lerps from the saved pose toward whatever
 * pose the transforms hold at that moment, with weights shaped by a shared curve.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;

[System.Serializable]
public class SnapshotTransformInfo
{
    public Transform            m_Transform;
    public Vector3              m_LocalPosition;
    public Quaternion           m_LocalRotation;
    public bool                 m_HasTranslation;
}

[System.Serializable]
public class SnapshotInfo
{
    /// <summary>
    /// -1 means no blend is running; otherwise it holds progress from 0 toward 1.
    /// </summary>
    private float                          m_SnapshotBlend;
    private float                          m_SnapshotBlendTime;
    private List< SnapshotTransformInfo >  m_SnapshotTransforms = new List< SnapshotTransformInfo >();

    public SnapshotInfo()
    {
        ClearSnapshot();
    }

    public void ClearSnapshot()
    {
        m_SnapshotTransforms.Clear();
        m_SnapshotBlend = m_SnapshotBlendTime = -1.0f;
    }

    public void AddTransformInfo( SnapshotTransformInfo _TransformInfo )
    {
        m_SnapshotTransforms.Add( _TransformInfo );
    }

    public void Update( AnimationCurve BlendCurve )
    {
        if( m_SnapshotBlend < 0.0f )
        {
            return;
        }

        // For example, a blend time of 0.2 at a 0.05 frame step advances 0.25 per call: 0.25, 0.5,
        // 0.75 and 1.0 blend, and the call reaching 1.25 ends it.
        m_SnapshotBlend += Time.deltaTime / m_SnapshotBlendTime;

        if( m_SnapshotBlend > 1.0f )
        {
            // Once finished, the transforms are no longer touched and keep their animated pose.
            m_SnapshotBlend = -1.0f;
            return;
        }

        // A curve value of 0 shows the snapshot and 1 shows the current pose.
        float _CurveValue = BlendCurve.Evaluate( m_SnapshotBlend );

        for( int i = m_SnapshotTransforms.Count - 1; i >= 0; --i )
        {
            SnapshotTransformInfo _Info = m_SnapshotTransforms[ i ];

            // Take Snapshot and Lerp to Current Local Transform
            if( _Info.m_HasTranslation )
            {
                _Info.m_Transform.localPosition = Vector3.Lerp( _Info.m_LocalPosition, _Info.m_Transform.localPosition, _CurveValue );
            }

            _Info.m_Transform.localRotation = Quaternion.Lerp( _Info.m_LocalRotation, _Info.m_Transform.localRotation, _CurveValue );
        }
    }

    public void Snapshot( float BlendTime )
    {
        m_SnapshotBlend = 0.0f;
        m_SnapshotBlendTime = BlendTime;

        // Position is captured only for bones flagged for translation; other bones blend only
        // rotation.
        for( int i = m_SnapshotTransforms.Count - 1; i >= 0; --i )
        {
            SnapshotTransformInfo _Info = m_SnapshotTransforms[ i ];

            if( _Info.m_HasTranslation )
            {
                _Info.m_LocalPosition = _Info.m_Transform.localPosition;
            }

            _Info.m_LocalRotation = _Info.m_Transform.localRotation;
        }
    }
}

[System.Serializable]
public class CharacterAnimationSnapshotHandler
{
    private                 SnapshotInfo            m_UpperBodySnapshotInfo = new SnapshotInfo();
    private                 SnapshotInfo            m_LowerBodySnapshotInfo = new SnapshotInfo();

    private                 AnimationCurve          m_BlendCurve;

    public void SetupSnapshotTransforms( GameObject _GameObject )
    {
        Transform[] _Transforms = _GameObject.GetComponentsInChildren< Transform >();
        foreach( Transform _Transform in _Transforms )
        {
            // T_SH
            if( _Transform.name.StartsWith( "T_SH_" ) )
            {
                // T_SH_R
                if( _Transform.name.StartsWith( "T_SH_Reference" ) || _Transform.name.Contains( "Camera" ) || _Transform.name.Contains( "World" ) )
                {
                    // DONT BOTHER WITH THIS
                    continue;
                }

                SnapshotTransformInfo _SnapshotTransformInfo = new SnapshotTransformInfo();
                _SnapshotTransformInfo.m_Transform = _Transform;

                // Only attachment bones and the root joint blend position as well as rotation.
                _SnapshotTransformInfo.m_HasTranslation = _Transform.name.Contains( "Attachment") ||
                                                          _Transform.name.Contains( "ROOTJ" );

                // Any bone with a parent matching the spine name belongs to the upper body; all
                // others go to the lower body.
                if( _Transform.gameObject.FindParentTransformContaining( "T_SH_Spine01J" ) != null )
                {
                    m_UpperBodySnapshotInfo.AddTransformInfo( _SnapshotTransformInfo );
                }
                else
                {
                    m_LowerBodySnapshotInfo.AddTransformInfo( _SnapshotTransformInfo );
                }
            }
        }

        // The curve is fetched once here, so setup must run before any blending.
        m_BlendCurve = GameCore.CharacterDatabase.GetCurve( "Snapshot Curve" ).m_Curve;
    }

    public void SnapshotAll( float BlendTime = 0.2f )
    {
        m_UpperBodySnapshotInfo.Snapshot( BlendTime );
        m_LowerBodySnapshotInfo.Snapshot( BlendTime );
    }

    public void SnapshotUpperBody( float BlendTime = 0.2f )
    {
        m_UpperBodySnapshotInfo.Snapshot( BlendTime );
    }

    /// <summary>
    /// Unlike the other two, this has no default blend time.
    /// </summary>
    public void SnapshotLowerBody( float BlendTime )
    {
        m_LowerBodySnapshotInfo.Snapshot( BlendTime );
    }

    public void HandleSnapshotBlending()
    {
        m_LowerBodySnapshotInfo.Update( m_BlendCurve );
        m_UpperBodySnapshotInfo.Update( m_BlendCurve );
    }
}
