/*
 * Drives a character's Animator through two logical layers: 0 for the full body and 1 for the
 * upper body, mapped to the animator layer chosen by SetUpperBodyLayer. SetAnimation looks up
 * state data in the shared animation database by controller index and state name. It records that
 * data on the layer entry, turns off trails left by a previous attack and cross-fades. Each Update
 * sets animator speed from the pause state and may relax culling for non-players. It then runs
 * each layer's registered handler and speed controller. The query methods read the recorded state
 * data rather than the Animator. Create must precede Initialise.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;

[System.Serializable]
public class AnimationLayerEntry
{
    /// <summary>
    /// Handlers receive the logical layer index, 0 or 1, not the animator layer.
    /// </summary>
    public delegate void AnimationHandler( int Layer );

    /// <summary>
    /// False until SetAnimation records a state on this layer; while false, no handler runs.
    /// </summary>
    public bool                 m_IsInitialised;
    /// <summary>
    /// Set by SetAnimation and cleared after the next handler pass, so NormalisedAnimTimeOnLayer
    /// reports -1 for that first frame.
    /// </summary>
    public bool                 m_IsNewState;
    public int                  m_Layer;
    public AnimationInfoEntry   m_CurrentAnimation;

    public Dictionary< string, AnimationHandler > m_AnimationHandlers;

    public AnimationPlaybackSpeedController m_PlaybackSpeedController;

    public AnimationLayerEntry( Animator _Animator, int Layer )
    {
        m_AnimationHandlers = new Dictionary< string, AnimationHandler >( 256 );
        m_IsInitialised = false;
        m_Layer = Layer;
        m_PlaybackSpeedController = new AnimationPlaybackSpeedController( _Animator );
    }

    public void CallAnimationHandler()
    {
        if( m_IsInitialised == false )
        {
            return;
        }

        // The handler for the current state is called on every Update while that state stays
        // current, not only on entry.
        if( m_AnimationHandlers.ContainsKey( m_CurrentAnimation.m_AnimationState ) )
        {
            m_AnimationHandlers[ m_CurrentAnimation.m_AnimationState ]( m_Layer );
        }

        m_IsNewState = false;
    }

    /// <summary>
    /// Registered handlers and the new-state flag are kept; only the current state is forgotten.
    /// </summary>
    public void Reset()
    {
        m_CurrentAnimation = null;
        m_IsInitialised = false;
    }
}


[System.Serializable]
public class CharacterAnimationController
{
    /// <summary>
    /// Animator layer index used for logical layer 1; it stays 0 until SetUpperBodyLayer is called.
    /// </summary>
    protected int                   m_UpperBodyLayer;

    protected AnimationDatabase     m_AnimationDatabase;
    protected Animator              m_Animator;
    protected ControllableCharacterBase m_CharacterBase;

    protected AnimationLayerEntry[]     m_AnimationLayerEntries;        
    /// <summary>
    /// Starts at -1 so the first SetAnimStance call always writes the parameter.
    /// </summary>
    private float                      m_CurrentAnimStanceValue;
    protected int                       m_ControllerIndex;
    /// <summary>
    /// Seconds counted on unpaused frames until the culling switch at 5 seconds.
    /// </summary>
    private float                      m_ActiveTime;

    public int UpperBodyLayer()
    {
        return m_UpperBodyLayer;
    }

    public Animator GetAnimator()
    {
        return m_Animator;
    }

    public ControllableCharacterBase CharacterBase()
    {
        return m_CharacterBase;
    }

    protected void ResetAnimLayers()
    {
        m_AnimationLayerEntries[ 0 ].Reset();       // All Layer
        m_AnimationLayerEntries[ 1 ].Reset();       // Upper Body
    }

    protected void SetupAnimLayers()
    {
        // Exactly two entries, matching logical layers 0 and 1 used by every other method.
        int _Length = 2;
        m_AnimationLayerEntries = new AnimationLayerEntry[_Length];
        m_AnimationDatabase = GameCoreClient.AnimationDatabase;

        for( int i = 0; i < _Length; ++i )
        {
            m_AnimationLayerEntries[ i ] = new AnimationLayerEntry( m_Animator, i );
        }
    }

    public void Create( ControllableCharacterBase _CharacterBase )
    {
        m_CharacterBase = _CharacterBase;

        m_Animator = m_CharacterBase.GetComponent<Animator>();
        SetupAnimLayers();
        m_ControllerIndex = 0;
    }

    public virtual void Initialise( ControllableCharacterBase _CharacterBase )
    {
        // Loads the controller asset named in the character config, replacing whatever the
        // Animator had.
        m_Animator.runtimeAnimatorController = GameCoreClient.GameAssetDatabase.Load< RuntimeAnimatorController >( _CharacterBase.m_CharacterConfig.animController );
        m_CurrentAnimStanceValue = -1.0f;

        // Always animate at first; Update relaxes this for non-players after 5 seconds.
        SetCullingMode( AnimatorCullingMode.AlwaysAnimate );

        m_ActiveTime = 0.0f;

        ResetAnimLayers();
    }

    public void SetUpperBodyLayer( string Mask )
    {
        m_UpperBodyLayer = m_Animator.GetLayerIndex( Mask );
    
        m_Animator.SetLayerWeight( m_UpperBodyLayer, 1.0f );
    }

    public void AddAnimationHandler( int Layer, string AnimState, AnimationLayerEntry.AnimationHandler Handler )
    {
        // Dictionary.Add throws if the same state already has a handler on that layer.
        m_AnimationLayerEntries[ Layer ].m_AnimationHandlers.Add( AnimState, Handler );
    }

    public void SetAnimation( string AnimState, int Layer, float BlendTime, float DestinationTime )
    {
        AnimationInfoEntry _AnimInfo = m_AnimationDatabase.GetAnimInfo( m_ControllerIndex, AnimState );
        // An unknown state leaves the layer's recorded state and the Animator untouched.
        if( _AnimInfo == null )
        {
            return;
        }

        // Before replacing an attack, its trails are switched off: 0 for a left attack and 1 for a
        // right attack.
        if( m_AnimationLayerEntries[ Layer ].m_CurrentAnimation != null && m_CharacterBase != null )
        {
            if( m_AnimationLayerEntries[ Layer ].m_CurrentAnimation.IsLeftAttack() )
            {
                m_CharacterBase.DeactivateWeaponTrail( 0 );
            }

            if( m_AnimationLayerEntries[ Layer ].m_CurrentAnimation.IsRightAttack() )
            {
                m_CharacterBase.DeactivateWeaponTrail( 1 );
            }
        }

        m_AnimationLayerEntries[ Layer ].m_IsInitialised = true;
        m_AnimationLayerEntries[ Layer ].m_IsNewState = true;
        m_AnimationLayerEntries[ Layer ].m_CurrentAnimation = _AnimInfo; 

        float _BlendTime = BlendTime;
        // A negative blend time, the default of the shorter overload, means using the state's own
        // default blend time.
        if( _BlendTime < 0.0f )
        {
            _BlendTime = _AnimInfo.m_DefaultBlendTime;
        }

        // SET UPPER BODY LAYER
        if( Layer == 1 )
        {
            // The layer entry was already updated with the logical index above; only the Animator
            // call needs the real layer.
            Layer = m_UpperBodyLayer;
        }

        m_Animator.CrossFade( _AnimInfo.hashCode, DestinationTime, _BlendTime, Layer );
    }


    public void SetAnimationPlaybackSpeed( string AnimState, int Layer, float ModifiedAnimLength, float AnimPercentageBeforeModification )
    {
        AnimationInfoEntry _AnimInfo = m_AnimationDatabase.GetAnimInfo( m_ControllerIndex, AnimState );
        if( _AnimInfo == null )
        {
            return;
        }
    }

    public void SetAnimation( string AnimState, int Layer, float BlendTime = -1.0f )
    {
        SetAnimation( AnimState, Layer, BlendTime, 0.0f );
    }

    public float NormalisedAnimTimeOnLayer( int Layer )
    {
        // The entry array is indexed by logical layer, but the Animator needs the mapped layer
        // index.
        int LayerIndex = ( Layer == 1 ) ? m_UpperBodyLayer : Layer;

        // -1 means the time is not yet meaningful: the state was set after the last Update, or the
        // layer is still blending.
        if( m_AnimationLayerEntries[ Layer ].m_IsNewState == true || m_Animator.IsInTransition( LayerIndex ) == true )
        {
            return -1.0f;
        }

        return m_Animator.GetCurrentAnimatorStateInfo( LayerIndex ).normalizedTime;
    }

    public AnimatorStateInfo GetAnimatorStateInfo( int Layer )
    {
        return m_Animator.GetCurrentAnimatorStateInfo( ( Layer == 1 ) ? m_UpperBodyLayer : Layer );
    }

    public AnimationInfoEntry GetAnimationInfoOnLayer( int Layer )
    {
        return m_AnimationLayerEntries[ Layer ].m_CurrentAnimation;
    }

    public AnimationInfoEntry GetAnimationInfo( string AnimState )
    {
        return m_AnimationDatabase.GetAnimInfo( m_ControllerIndex, AnimState );
    }

    public bool IsLocomotionDisabled()
    {
        AnimationInfoEntry _Animation = this.GetAnimationInfoOnLayer( 0 );
        if( _Animation == null )
        {
            return false;
        }

        bool _Bool = _Animation.DisableLocomotion();
        // An override below 1 re-enables locomotion partway through. For example, with 0.6, the
        // result turns false once the normalised time reaches 0.6. While the layer is
        // transitioning, the time is -1, so locomotion stays disabled.
        if( _Bool == true && _Animation.m_OverrideLocomtionDisableTime < 1.0f )
        {
            float _AnimTime = this.NormalisedAnimTimeOnLayer( 0 );
            if( _AnimTime >= _Animation.m_OverrideLocomtionDisableTime )
            {
                _Bool = false;
            }
        }

        return _Bool;
    }

    public bool IsRotationDisabled()
    {
        AnimationInfoEntry _Animation = this.GetAnimationInfoOnLayer( 0 );

        return _Animation.DisableRotation();
    }

    public bool IsManualAttack()
    {
        AnimationInfoEntry _AnimationLayer0 = this.GetAnimationInfoOnLayer( 0 );
        AnimationInfoEntry _AnimationLayer1 = this.GetAnimationInfoOnLayer( 1 );

        return ( _AnimationLayer0 != null && _AnimationLayer0.IsManualAttack() ) || ( _AnimationLayer1 != null && _AnimationLayer1.IsManualAttack() );
    }

    public bool IsIdlingOnLayer( int Layer )
    {
        AnimationInfoEntry _Animation = this.GetAnimationInfoOnLayer( Layer );

        return _Animation == null ? false : _Animation.IsIdleAnim();
    }

    public bool IsPlayingStunAnim()
    {
        AnimationInfoEntry _Animation = this.GetAnimationInfoOnLayer( 0 );

        return _Animation == null ? false : _Animation.IsStunAnim();
    }

    public bool IsPlayingGatheringAnim()
    {
        AnimationInfoEntry _Animation = this.GetAnimationInfoOnLayer( 0 );

        return _Animation == null ? false : _Animation.IsGatheringAnim();
    }

    /// <summary>
    /// -1 checks either side, 0 only left, and any other value only right, across both layers.
    /// </summary>
    public bool IsAttackAnimPlaying( int LeftRight = -1 )
    {
        AnimationInfoEntry _AnimationLayer0 = this.GetAnimationInfoOnLayer( 0 );
        AnimationInfoEntry _AnimationLayer1 = this.GetAnimationInfoOnLayer( 1 );

        if( LeftRight == -1 )
        {
            if( ( _AnimationLayer0 != null && _AnimationLayer0.IsLeftAttack() ) ||
                ( _AnimationLayer1 != null && _AnimationLayer1.IsLeftAttack() ) ||
                ( _AnimationLayer0 != null && _AnimationLayer0.IsRightAttack() ) ||
                ( _AnimationLayer1 != null && _AnimationLayer1.IsRightAttack() ) )
            {
                return true;
            }
        }
        else if( LeftRight == 0 )
        {
            if( ( _AnimationLayer0 != null && _AnimationLayer0.IsLeftAttack() ) ||
                ( _AnimationLayer1 != null && _AnimationLayer1.IsLeftAttack() ) )
            {
                return true;
            }
        }
        else
        {
            if( ( _AnimationLayer0 != null && _AnimationLayer0.IsRightAttack() ) ||
                ( _AnimationLayer1 != null && _AnimationLayer1.IsRightAttack() ) )
            {
                return true;
            }
        }

        return false;
    }

    public void Update()
    {
        if( GameCoreClient.IsGamePaused() == true )
        {
            // While paused the Animator is frozen, but the handlers and speed controllers below
            // still run.
            m_Animator.speed = 0.0f;
        }
        else
        {
            m_Animator.speed = 1.0f;
            
            // A missing character base counts as a non-player.
            bool _IsPlayer = ( m_CharacterBase == null ) ? false : m_CharacterBase.IsPlayer() || m_CharacterBase.IsPlayerPet();

            // The timer stops at 5, so the culling mode is switched once per Initialise. Only
            // unpaused frames count toward it.
            if( _IsPlayer == false && m_ActiveTime < 5.0f )
            {
                m_ActiveTime += Time.deltaTime;
                if( m_ActiveTime >= 5.0f )
                {
                    SetCullingMode( AnimatorCullingMode.CullUpdateTransforms );
                }
            }

        }

        foreach( AnimationLayerEntry _AnimationInfo in m_AnimationLayerEntries )
        {
            _AnimationInfo.CallAnimationHandler();
            _AnimationInfo.m_PlaybackSpeedController.Update();
        }
    }
    
    public void SetAnimStance( AnimationStance Stance, bool PlayTransitionAnims = true )
    {
        // The enum value goes through int to float, and the Animator is written only when it
        // changes.
        float _Stance = (int)Stance;

        if( m_CurrentAnimStanceValue != _Stance )
        {
            m_CurrentAnimStanceValue = _Stance;
            m_Animator.SetFloat( "AnimStance", m_CurrentAnimStanceValue );
        }
    }

    public void SetFloatParameter( string Parameter, float Value )
    {
        // Null or empty parameter names are ignored instead of being passed to the Animator.
        if( !Parameter.IsNullOrEmpty() )
        {
            m_Animator.SetFloat( Parameter, Value );
        }
    }

    public void SetCullingMode( AnimatorCullingMode CullingMode )
    {
        m_Animator.cullingMode = CullingMode;
    }

}
