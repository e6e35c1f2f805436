/*
 * The setters assign through the EmissionModule struct, which Unity ties to its particle system;
 * Scaled multiplies a curve copy's constants and curve multiplier by one factor.
 */
using UnityEngine;


public static class ParticleSystemExt
{
    public static bool SetEnabled(this ParticleSystem.EmissionModule e, bool enabled)
    {
        return e.enabled = enabled;
    }

    public static ParticleSystem.MinMaxCurve SetRate(this ParticleSystem.EmissionModule e, ParticleSystem.MinMaxCurve rate)
    {
        return e.rateOverTime = rate;
    }

    public static ParticleSystem.MinMaxCurve Scaled(this ParticleSystem.MinMaxCurve c, float scale)
    {
        c.constantMax *= scale;
        c.constantMin *= scale;
        c.curveMultiplier *= scale;
        return c;
    }
}
