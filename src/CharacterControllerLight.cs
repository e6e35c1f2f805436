/*
 * Gives an object a rigidbody that physics cannot rotate, with gravity off. Initialise then turns
 * its capsule into a kinematic trigger lying along the Z axis, with fixed radius and height, so it
 * senses overlaps without pushing anything. Create must run before the other methods.
 */
using UnityEngine;

// Turns the capsule collider into a larger version to detect proximity to Character

[System.Serializable]
public class CharacterControllerLight
{
	private Rigidbody m_RigidBody = null;
	private CapsuleCollider m_CapsuleCollider = null;
	private GameObject m_Parent = null;

	public float CapsuleRadius()
	{
		return m_CapsuleCollider.radius;
	}

	/// <summary>
	/// The CapsuleCollider must already be on Parent; it is not added here.
	/// </summary>
	public void Create(GameObject Parent)
	{
		m_Parent = Parent;

		m_RigidBody = Parent.GetComponent<Rigidbody>();
		if (m_RigidBody == null)
		{
			m_RigidBody = Parent.AddComponent<Rigidbody>();
		}

		m_RigidBody.constraints = RigidbodyConstraints.FreezeRotation;
		m_RigidBody.useGravity = false;
		m_RigidBody.interpolation = RigidbodyInterpolation.Interpolate;

		m_CapsuleCollider = Parent.GetComponent<CapsuleCollider>();
	}

	public void Initialise()
	{
		// Kinematic plus trigger means the body is moved only by SetPositionAndRotation, never by
		// contacts.
		m_RigidBody.isKinematic = true;
		m_CapsuleCollider.isTrigger = true;
		m_CapsuleCollider.direction = (int)Framework.PhysicsUtil.CapsuleDirection.ZAxis;

		m_CapsuleCollider.center = Vector3.zero;
		m_CapsuleCollider.radius = 0.75f;
		m_CapsuleCollider.height = 2.5f;
	}

	public void DisableCollisions()
	{
		m_CapsuleCollider.enabled = false;
	}

	public void SetPositionAndRotation(Vector3 Position, Quaternion Rotation)
	{
		m_RigidBody.transform.position = Position;
		m_RigidBody.transform.rotation = Rotation;
		m_Parent.transform.position = Position;
		m_Parent.transform.rotation = Rotation;
	}
}
