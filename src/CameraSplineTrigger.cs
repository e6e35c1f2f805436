/*
 * Trigger volume carrying camera spline settings for the main camera's GameCameraNew, registering
 * itself there when a collider enters and deregistering when one leaves.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraSplineTrigger : MonoBehaviour {

	private GameCameraNew m_GameCamera;
	public CameraType m_CameraType;
	public CameraSpline m_PlayerSpline;
	public CameraSpline m_CameraSpline;

	public AnimationCurve m_ProgressCurve;
	public AnimationCurve m_TransitionCurve;

	public bool m_LockChildren;

	public enum CameraType
	{
		None = 0,
		DefaultRotationModifier = 1,
		TrackTarget = 2,
		TrackTargetSpline = 3,
	};

	public CameraTrigger[] m_CameraRotationTriggers = new CameraTrigger[2];
	public bool m_Automate = true;

	[Range(20,120)]
	public float m_FieldOfView = 60f;
	public float m_SplineRadius = 5f;
	public float m_BlendRange = 5f;

	private float m_Influence = 0f;
	public float Influence
	{
		get{return m_Influence;}
		set{m_Influence=value;}
	}

	private float m_ClosestTpos;
	public float ClosestTpos
	{
		get{return m_ClosestTpos;}
		set{m_ClosestTpos=value;}
	}

	/// <summary>
	/// Needs a main camera with GameCameraNew. In play mode a None type is logged and replaced with
	/// TrackTarget; in edit mode it stays as set.
	/// </summary>
	void Awake(){
		m_GameCamera = Camera.main.gameObject.GetComponent <GameCameraNew>();
		if ( Application.isPlaying  && m_CameraType == CameraType.None 
       ){
			Debug.LogError("Camera trigger " + gameObject.name + " is set to type 'None'. Changing to 'TrackTarget'.");
            m_CameraType = CameraType.TrackTarget;
        }
	}

	/// <summary>
	/// No collider filter: every entering collider triggers registration.
	/// </summary>
	void OnTriggerEnter(Collider collider)
	{
		m_GameCamera.RegisterCameraSplineTrigger(this);
	}

	public void OnTriggerExit(Collider collider)
	{
		m_GameCamera.DeregisterCameraSplineTrigger(this);
	}


}
