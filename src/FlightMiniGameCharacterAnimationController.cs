/*
 * Drives a flight mini-game character's Animator through the CharacterAnimationController base.
 * Create attaches an Animator with no character base and sets up its layers. One of the Initialise
 * overloads then loads the controller asset named in a player or character config and keeps the
 * Animator updating while off screen.
 */
using UnityEngine;

[System.Serializable]
public class FlightMiniGameCharacterAnimationController : CharacterAnimationController
{
    public void Create(Animator _Animator)
    {
        m_CharacterBase = null;
        m_Animator = _Animator;
        SetupAnimLayers();
        m_ControllerIndex = 1;
    }

    public void Initialise(PlayerConfig _PlayerConfig)
    {
		m_Animator.runtimeAnimatorController = GameCoreClient.GameAssetDatabase.Load<RuntimeAnimatorController>(_PlayerConfig.flightMinigameAnimController);
        SetCullingMode(AnimatorCullingMode.AlwaysAnimate);
    }

    public void Initialise(FlightMiniGameCharacterConfig _CharacterConfig)
    {
           m_Animator.runtimeAnimatorController = GameCoreClient.GameAssetDatabase.Load<RuntimeAnimatorController>(_CharacterConfig.animController);
        SetCullingMode(AnimatorCullingMode.AlwaysAnimate);

        ResetAnimLayers();
    }
    public void SetIdleAnim(int Layer = 0, float BlendTime = -1.0f, float DestinationTime = 0.0f)
    {
        // Skips the request when the layer is already idling, so repeated calls don't restart the
        // Idle blend.
        if (!IsIdlingOnLayer(Layer))
        {
            SetAnimation("Idle", Layer, BlendTime, DestinationTime);
        }
    }
}
