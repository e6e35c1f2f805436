using System.Linq;
using UnityEngine;
using Xunit;

public class CameraTests
{
    static GameCameraNew Camera() { return GameCoreClient.GameCamera; }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", was " + actual);
    }

    /// <summary>How far, in degrees, the camera looks away from where it looked.</summary>
    static float Turn(Quaternion from) { return Vector3.Angle(from * Vector3.forward, Camera().transform.rotation * Vector3.forward); }

    static void Walk(Vector3 position) { PlayerBase.Player.PositionPlayer(position, Quaternion.identity); }

    /// <summary>Snaps the camera to where it is headed, as it does when the player enters a zone.</summary>
    static Vector3 Settle()
    {
        EngineHost.RunFrames(30);
        Camera().Initialise();
        EngineHost.RunFrames(1);
        return Camera().transform.position;
    }

    /// <summary>An object of a level, built inactive so that its fields are set before it wakes.</summary>
    static T Place<T>(string name, Vector3 position, System.Action<T> set) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        var component = go.AddComponent<T>();
        set(component);
        go.SetActive(true);
        return component;
    }

    static CameraSpline Path(string name, Vector3 from, Vector3 to)
    {
        return Place<CameraSpline>(name, Vector3.zero, spline => spline.m_CameraSplinePointArray.m_Points = new[]
        {
            new CameraSplinePoint { m_Position = from, m_Rotation = Quaternion.identity },
            new CameraSplinePoint { m_Position = to, m_Rotation = Quaternion.identity },
        });
    }

    static GameObject Step(Vector3 position, float height)
    {
        var step = new GameObject("Step");
        step.layer = LayerMask.NameToLayer("Terrain");
        step.transform.position = position + Vector3.up * (height - 0.5f);
        step.AddComponent<BoxCollider>().size = new Vector3(4f, 1f, 4f);
        return step;
    }

    /// <summary>In the zone the main camera follows the player from behind at the entry point's
    /// distance, leaning the player's way; a zoom step brings it closer; a small step up leaves it
    /// where it is and a bigger one lifts it by what goes past its dead band.</summary>
    [Fact]
    public void TheGameCameraFollowsThePlayerWithItsZoomAndDeadBand()
    {
        ZoneTests.EnterZone();
        try
        {
            var camera = Camera();
            Assert.Same(UnityEngine.Camera.main, camera.GetCamera());
            Assert.True(camera.enabled);
            var start = PlayerBase.Player.transform.position;
            // 15 behind the point 2 above the player, then 2.5 ahead again (the pan offset).
            Near(new Vector3(start.x, start.y + 2f, start.z - 12.5f), Settle());
            Assert.Equal(0f, camera.transform.rotation.eulerAngles.y, 3);

            // Running on, the camera trails a little further back, and catches up once the player stops.
            PlayerBase.Player.RunToTarget(start + new Vector3(0f, 0f, 10f));
            EngineHost.RunFrames(30);
            Assert.InRange(PlayerBase.Player.transform.position.z - camera.transform.position.z, 12.6f, 20f);
            Assert.True(EngineHost.RunUntil(() => Mathf.Abs(PlayerBase.Player.transform.position.z - 12.5f - camera.transform.position.z) < 0.01f, 600));

            // The second zoom step: 0.8 of the distance and of the pan offset.
            camera.ChangeZoom();
            Assert.Equal(PlayerBase.Player.transform.position.z - 12f + 2f, Settle().z, 3);

            // A step 0.3 up stays inside the 0.4 dead band; one of 1 lifts the camera to 0.4 below
            // the point above the player.
            float height = camera.transform.position.y;
            Step(start + new Vector3(0f, 0f, 16f), 0.3f);
            Step(start + new Vector3(0f, 0f, 22f), 1f);
            PlayerBase.Player.RunToTarget(start + new Vector3(0f, 0.3f, 16f));
            EngineHost.RunFrames(150);
            Assert.InRange(PlayerBase.Player.transform.position.y, 0.2f, 0.3f);
            Assert.Equal(height, camera.transform.position.y, 3);
            PlayerBase.Player.RunToTarget(start + new Vector3(0f, 1f, 22f));
            EngineHost.RunFrames(150);
            Assert.InRange(PlayerBase.Player.transform.position.y, 0.9f, 1f);
            Assert.Equal(PlayerBase.Player.transform.position.y + 2f - 0.4f, camera.transform.position.y, 1);
            camera.ChangeZoom();
            camera.ChangeZoom();
        }
        finally
        {
            ZoneTests.QuitToTitle();
        }
    }

    /// <summary>A fixed camera takes over the view while the player is in its zone and gives it back
    /// when the player leaves; two camera spline zones over one stretch blend the camera as one
    /// does.</summary>
    [Fact]
    public void CameraZonesAndCameraSplinesBlendTheCamera()
    {
        ZoneTests.EnterZone();
        try
        {
            var camera = Camera();
            var start = PlayerBase.Player.transform.position;
            var follow = Settle();

            // A fixed camera 20 to the side: 10 back from it and 5 up, looking at it.
            var lookout = start + new Vector3(40f, 0f, 0f);
            Place<CameraTrigger>("Lookout", lookout, trigger =>
            {
                trigger.m_CameraType = CameraTrigger.CameraType.FixedCamera;
                trigger.m_InnerRadius = 5f;
                trigger.m_Radius = 10f;
                trigger.m_CameraDistance = 10f;
                trigger.m_Height = 5f;
            });
            Walk(lookout);
            EngineHost.RunFrames(2);
            Near(lookout + new Vector3(0f, 5f, -10f), Settle());
            Assert.Equal(26.565f, camera.transform.rotation.eulerAngles.x, 2);
            Walk(start);
            Near(follow, Settle());

            // The player 7.5 from a spline's path: half way into its blend range.
            var along = Path("PlayerPath", start + new Vector3(7.5f, 2f, -20f), start + new Vector3(7.5f, 2f, 40f));
            var above = Path("CameraPath", start + new Vector3(20f, 10f, -20f), start + new Vector3(20f, 10f, 40f));
            System.Func<string, CameraSplineTrigger> splineZone = name => Place<CameraSplineTrigger>(name, start, trigger =>
            {
                var sphere = trigger.gameObject.AddComponent<SphereCollider>();
                sphere.isTrigger = true;
                sphere.radius = 3f;
                trigger.m_CameraType = CameraSplineTrigger.CameraType.TrackTargetSpline;
                trigger.m_PlayerSpline = along;
                trigger.m_CameraSpline = above;
                trigger.m_ProgressCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                trigger.m_TransitionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
            var first = splineZone("Ridge");
            var one = Settle();
            Assert.Equal(0.5f, first.Influence, 3);
            // Half the following camera, half the camera path's point abreast of the player.
            Near((follow + start + new Vector3(20f, 10f, 0f)) / 2f, one);
            var second = splineZone("RidgeAgain");
            Near(one, Settle());
            Assert.Equal(0.5f, second.Influence, 3);
        }
        finally
        {
            ZoneTests.QuitToTitle();
        }
    }

    /// <summary>A shake near the player fades in, rocks the camera, fades out and leaves it as it
    /// was; a fog zone brings its fog and far clip in as the player walks into it, over the level's
    /// defaults, and takes them away again.</summary>
    [Fact]
    public void ShakesFadeInAndOutAndFogZonesSetTheFogAndFarClip()
    {
        ZoneTests.EnterZone();
        var effects = GameCoreClient.EffectsManager;
        try
        {
            var camera = Camera();
            var start = PlayerBase.Player.transform.position;
            Settle();
            var still = camera.transform.rotation;

            effects.Add3DCameraShake(start, 10f, 20f, 20f, 5f, 0.5f, 0.25f, 0.25f);
            var shake = effects.m_ActiveCameraShakes.Single();
            EngineHost.RunFrames(6);
            Assert.InRange(shake.m_Fade, 0.2f, 0.8f);
            EngineHost.RunFrames(30);
            Assert.Equal(1f, shake.m_Fade);
            // It heads for random points, some near the middle: over its full strength it rocks the camera.
            float most = Turn(still);
            while (shake.m_Fade == 1f && effects.m_ActiveCameraShakes.Count == 1)
            {
                EngineHost.RunFrames(1);
                most = Mathf.Max(most, Turn(still));
            }
            Assert.InRange(most, 0.5f, 10f);
            Assert.True(EngineHost.RunUntil(() => effects.m_ActiveCameraShakes.Count == 0, 60));
            EngineHost.RunFrames(30);
            Assert.Equal(0f, Turn(still), 2);

            // The level's fog, taken as the defaults by its default fog trigger.
            RenderSettings.fogColor = Color.grey;
            RenderSettings.fogStartDistance = 20f;
            RenderSettings.fogEndDistance = 80f;
            camera.GetCamera().farClipPlane = 100f;
            var defaults = Place<FogTrigger>("LevelFog", start, fog => fog.m_SetAsDefaultValues = true);
            Assert.False(defaults.gameObject.activeSelf);
            var mist = start + new Vector3(0f, 0f, 50f);
            Place<FogTrigger>("Mist", mist, fog =>
            {
                fog.m_Colour = Color.white;
                fog.m_Start = 2f;
                fog.m_End = 30f;
                fog.m_FarClip = 40f;
                fog.m_InnerRadius = 5f;
                fog.m_OuterRadius = 15f;
            });
            EngineHost.RunFrames(2);
            Assert.Equal(100f, camera.GetCamera().farClipPlane);
            Assert.Equal(Color.grey, RenderSettings.fogColor);

            // At the edge of its inner radius the mist is all there is; half way out, half of it.
            Walk(mist - new Vector3(0f, 0f, 5f));
            EngineHost.RunFrames(2);
            Assert.Equal(40f, camera.GetCamera().farClipPlane, 3);
            Assert.Equal(1f, RenderSettings.fogColor.g, 3);
            Assert.Equal(2f, RenderSettings.fogStartDistance, 3);
            Walk(mist - new Vector3(0f, 0f, 10f));
            EngineHost.RunFrames(2);
            Assert.Equal(70f, camera.GetCamera().farClipPlane, 3);
            Assert.Equal(55f, RenderSettings.fogEndDistance, 3);
            Walk(start);
            EngineHost.RunFrames(2);
            Assert.Equal(100f, camera.GetCamera().farClipPlane);
            Assert.Equal(20f, RenderSettings.fogStartDistance);
        }
        finally
        {
            ZoneTests.QuitToTitle();
        }
    }
}
