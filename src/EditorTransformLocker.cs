/*
 * In edit mode and play, snaps the object back every Update to the pose recorded in Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorTransformLocker : MonoBehaviour 
{
	private Vector3 lastPos;
	private Quaternion lastRot;
	
	void Awake()
	{
		lastPos = transform.position;
		lastRot = transform.rotation;
	}
	
	void Update()
	{
		transform.position = lastPos;
		transform.rotation = lastRot;
	}
}
