/*
 * Toggles jetpack trail particle emission in response to the jetpack state event, subscribing only
 * while enabled. A separate set of minigame trails replaces the normal ones during the flight
 * minigame.
 */
using UnityEngine;

public class JetpackVFXHandler : MonoBehaviour
{
    public ParticleSystem[] m_TrailVFX;
    public ParticleSystem[] m_MinigameTrailVFX;

    public void OnEnable()
    {
        GameEventManager.OnJetpackStateChanged.AddListener(OnJetpackStateChanged);
    }

    private void OnDisable()
    {
        GameEventManager.OnJetpackStateChanged.RemoveListener(OnJetpackStateChanged);
    }

    void OnJetpackStateChanged(bool State)
    {
        if (State)
        {
            EnableEmission();
        }
        else
        {
            DisableEmission();
        }
    }

    void DisableEmission()
    {
        foreach (var particle in m_TrailVFX)
        {
            // emission is a struct module; setting enabled on the local copy still applies to the
            // particle system.
            var emission = particle.emission;
            emission.enabled = false;
        }
    }

    void EnableEmission()
    {
        foreach(var particle in m_TrailVFX)
        {
            var emission = particle.emission;
            emission.enabled = true;
        }
    }

    public void SetupForFlightMinigame()
    {
        // Nothing in this class turns the minigame trails off again, and a later state event
        // re-enables only the normal trails.
        DisableEmission();

        foreach (var particle in m_MinigameTrailVFX)
        {
            var emission = particle.emission;
            emission.enabled = true;
        }

    }
}
