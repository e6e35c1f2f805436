/*
 * Defines serializable projectile data and a database that loads it along with camera shake
 * setups. Projectiles sit in a dictionary keyed by id and read from JSON; camera shakes come from
 * an array and are indexed into two lookup dictionaries, by id and by name, which CreateFrom
 * builds after loading. Getters treat id 0 or an empty name as "none" and return null quietly,
 * while other misses log an error and return null. Projectile options are bit flags, each tested
 * by its own small method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Framework;

#pragma warning disable 0219

/// <summary>
/// Marker attribute for fields; it holds no data.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ProjectileAttribute : PropertyAttribute { }

//This is the data for a projectile that is shared between all prefabs
[Serializable] //Serializable means it is written to the inspector
public class Projectile
{
    public string m_Name;

    public int m_ID;
    
    /// <summary>
    /// All three sub-objects are created up front, so none is null on a newly constructed
    /// projectile.
    /// </summary>
    public ProjectilePrefabSetup m_Prefabs = new ProjectilePrefabSetup();
    
    public ParabolicData m_ParabolicData = new ParabolicData();
    
    public NonParabolicData m_NonParabolicData = new NonParabolicData();

    public Vector3 m_VisualRotationVelocity;

    [FlagsAttribute]
    public enum ProjectileFlags
    {
        /// <summary>
        /// Each value is a distinct power of two, so any mix fits in one field; each Is/Rotate
        /// method tests exactly one bit.
        /// </summary>
        IsParabolic = 1,
        RotateToTravelDirection = 2,
        RotateToTargetOnSpawn = 4,
        IsHoming = 8,
        IsFromJetpack = 16,
        TimeBasedTravel = 32,
        FlightMiniGamePlayerProjectile = 64,
        FlightMiniGameEnemyProjectile = 128,
        FlightMiniGamePlayerBomb = 256
    }

    [BitMask(typeof(ProjectileFlags))]
    public ProjectileFlags  m_Flags;

    public int m_LaunchSFXID;

    public int m_ImpactSFXID;

    public Projectile()
    {
        // Empty rather than null, so ToString on a newly constructed projectile never returns
        // null.
        m_Name = string.Empty;
    }

    public bool IsParabolic()
    {
        return (m_Flags & ProjectileFlags.IsParabolic) != 0;
    }

    public bool RotateToTravelDirection()
    {
        return (m_Flags & ProjectileFlags.RotateToTravelDirection) != 0;
    }

    public bool RotateToTargetOnSpawn()
    {
        return (m_Flags & ProjectileFlags.RotateToTargetOnSpawn) != 0;
    }

    public bool IsHoming()
    {
        return (m_Flags & ProjectileFlags.IsHoming) != 0;
    }

    public bool IsFromJetpack()
    {
        return (m_Flags & ProjectileFlags.IsFromJetpack) != 0;
    }

    public bool IsTimeBased()
    {
        return (m_Flags & ProjectileFlags.TimeBasedTravel) != 0;
    }

    public bool IsFlightMiniGamePlayerProjectile()
    {
        return (m_Flags & ProjectileFlags.FlightMiniGamePlayerProjectile) != 0;
    }

    public bool IsFlightMiniGameEnemyProjectile()
    {
        return (m_Flags & ProjectileFlags.FlightMiniGameEnemyProjectile) != 0;
    }

    public bool IsFlightMiniGamePlayerBomb()
    {
        return (m_Flags & ProjectileFlags.FlightMiniGamePlayerBomb) != 0;
    }
	
    public override string ToString()
    {
        return m_Name;
    }

}

[Serializable]


public class ProjectilePrefabSetup
{
    [GameAsset]
    public int m_ProjectileAssetID;

    [GameAsset]
    public int m_ImpactAssestID;
}

[Serializable]
public class ParabolicData
{
    public float TimeTotarget;
    public MinMaxRange Speed;
    public float Gravity;
}

[Serializable]
public class NonParabolicData
{
    public float InitialSpeed;
    public float Acceleration;
    public float MaxSpeed;
    public float InitialXAngle;
    public float m_Life;
    public float m_Radius;

    public float m_MaxHomingLerp;
}

[Serializable]
public class MinMaxRange
{
    public float m_Min;
    public float m_Max;

    //Constructor
    public MinMaxRange()
    {
        m_Min = 0.0f;
        m_Max = 0.0f;
    }

    public MinMaxRange(MinMaxRange rhs)
    {
        // Copies both bounds from rhs.
        m_Min = rhs.m_Min;
        m_Max = rhs.m_Max;
    }

    public MinMaxRange(float Min, float Max)
    {
        m_Min = Min;
        m_Max = Max;
    }


    public float GetRandomFloatValue()
    {
        return RandomNumber.Range(m_Min, m_Max);
    }

    public int GetRandomIntValue()
    {
        // Bounds are truncated toward zero before the call, so a range of 1.9 to 4.7 becomes 1 to
        // 4.
        return RandomNumber.Range((int)m_Min, (int)m_Max);
    }

    public float Lerp(float Amount)
    {
        // Mathf.Lerp clamps Amount to 0–1: with range 2 to 6, Amount 0.25 gives 3 and Amount 1.5
        // gives 6.
        return Mathf.Lerp(m_Min, m_Max, Amount);
    }
}

[Serializable] public class ProjectileDatabase
{
    public const string filename = "Projectiles";
    public const int version = 1;

    /// <summary>
    /// Source for the two camera shake dictionaries, which CreateCameraShakeLookup rebuilds from
    /// it.
    /// </summary>
    public CameraShakeArray m_CameraShakeArray = new CameraShakeArray();

    [Newtonsoft.Json.JsonProperty]
    private Dictionary<int, Projectile> projectiles;

    /// <summary>
    /// Private and not marked JsonProperty, so Newtonsoft skips both lookups by default; they are
    /// derived data built by CreateCameraShakeLookup.
    /// </summary>
    private Dictionary<int, CameraShakeSetup> cameraShakes = new Dictionary<int, CameraShakeSetup>();

    private Dictionary<string, CameraShakeSetup> cameraShakeNames = new Dictionary<string, CameraShakeSetup>();

    public Projectile GetProjectile(int ID)
    {
        // Id 0 means "no projectile" and returns null without logging.
        if (ID == 0)
        {
            return null;
        }

        Projectile projectile;
        if (projectiles.TryGetValue(ID, out projectile) == false)
        {
            Debug.LogError("Failed to find projectile " + ID);
        }
        return projectile;
    }

    public CameraShakeSetup GetCameraShake(int ID)
    {
        if (ID == 0)
        {
            return null;
        }

        CameraShakeSetup cameraShakeSetup;
        if (cameraShakes.TryGetValue(ID, out cameraShakeSetup) == false)
        {
            Debug.LogError("Failed to find camera shake " + ID);
        }
        return cameraShakeSetup;
    }

    public CameraShakeSetup GetCameraShake(string ID)
    {
        // Returns null without logging when IsNullOrEmpty reports true.
        if (ID.IsNullOrEmpty())
        {
            return null;
        }

        CameraShakeSetup cameraShakeSetup;
        if (cameraShakeNames.TryGetValue(ID, out cameraShakeSetup) == false)
        {
            Debug.LogError("Failed to find camera shake " + ID);
        }
        return cameraShakeSetup;
    }

    public void CreateCameraShakeLookup()
    {
        // Both maps are cleared first so a rebuild does not collide with old keys; within one
        // array, a repeated m_ID or name makes Dictionary.Add throw.
        cameraShakes.Clear();
        cameraShakeNames.Clear();
        foreach (var cameraShake in m_CameraShakeArray.m_CameraShakes)
        {
            cameraShakes.Add(cameraShake.m_ID, cameraShake);
            cameraShakeNames.Add(cameraShake.name, cameraShake);
        }
    }

    public static ProjectileDatabase CreateFrom(string filename)
    {
        ProjectileDatabase database = DataHelper.Load<ProjectileDatabase>(filename, typeof(ProjectileDatabase).Name, null, version);

        if (database != null)
        {
            // fill lookups
            database.CreateCameraShakeLookup();
        }

        return database;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class CameraShakeAttribute : PropertyAttribute { }

/// <summary>
/// Plain data row; m_ID and name are the two keys the database indexes it by.
/// </summary>
public class CameraShakeSetup
{
    public int m_ID;
    public string name;
    public float m_InnerRadius;
    public float m_OuterRadius;
    public float m_Ferocity;
    public float m_Intensity;
    public float m_Duration;
    public float m_FadeInTime;
    public float m_FadeOutTime;
    public bool m_Is2D;
}

public class CameraShakeArray
{
    /// <summary>
    /// Starts as an empty array, so building the lookups with no shakes loaded leaves both maps
    /// empty.
    /// </summary>
    public CameraShakeSetup[] m_CameraShakes = new CameraShakeSetup[0];
}
