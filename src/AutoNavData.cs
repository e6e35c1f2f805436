/*
 * Tracks one automatic task for a character: either running to within range of a target and
 * optionally turning to face it, or holding a queued ability until the combat handler reports it
 * can be cast. Each Initialise method first cancels any active task, which runs that task's fail
 * callback, and then sets up the new one. Update must be called every frame to advance the task.
 * Every path ends in Complete or Cancel, which set the type back to None.
 */
using UnityEngine;
using System;

public class AutoNavData
{
	public enum Stage {Navigating, Rotating}
	public enum Type {None, QueuedAbility, NavToTarget}
	private Type m_Type;
	private Stage m_Stage;
	private GameObject m_Target;

	private float m_Range, m_RotateToTargetRate, m_DestinationYRot;
	private System.Action m_CompleteAction, m_FailAction;
	private bool m_CanBeDisabled;
	private AbilityHandler m_QueuedAbilityHandler;
	private ControllableCharacterBase m_CharacterBase;
	private bool m_QueuedLeftHand;

	public AutoNavData(ControllableCharacterBase Character)
	{
		m_Type = Type.None;
		m_CharacterBase = Character;
	}

	/// <summary>
	/// Overrides the caller's yaw and turn rate only for a NavToTarget task in the Rotating stage;
	/// otherwise both refs are left untouched.
	/// </summary>
	public void ApplyDesintationYRot(ref float YRot, ref float TurnLerp)
	{
		if(m_Type == Type.NavToTarget && m_Stage == Stage.Rotating)
		{
			YRot = m_DestinationYRot;
			TurnLerp = m_RotateToTargetRate;
		}
	}

	public AbilityHandler QueuedAbilityHandler()
	{
		if(m_Type == Type.QueuedAbility)
		{
			return m_QueuedAbilityHandler;
		}

		return null;
	}

	public GameObject QueuedAbilityTarget()
	{
		if(m_Type == Type.QueuedAbility)
		{
			return m_Target;
		}

		return null;
	}

	public bool IsActive()
	{
		return m_Type != Type.None;
	}

	/// <summary>
	/// Does nothing when idle; otherwise runs the fail callback, clears the task and stops the
	/// character's run.
	/// </summary>
	public void Cancel()
	{
		if(m_Type == Type.None)
		{
			return;
		}

		if(m_FailAction != null)
		{
			m_FailAction();
		}

		m_Type = Type.None;
		m_Target = null;
		m_CharacterBase.CancelRunToTarget();
	}

	/// <summary>
	/// Unlike Cancel, this does not call CancelRunToTarget; the complete callback runs before the
	/// state is cleared.
	/// </summary>
	public void Complete()
	{
		if(m_Type == Type.None)
		{
			return;
		}

		if(m_CompleteAction != null)
		{
			m_CompleteAction();
		}

		m_Type = Type.None;
		m_Target = null;
	}

	public void InitialiseNavToTarget(GameObject Target, float Range, System.Action CompleteAction = null, System.Action FailAction = null, float RotateToTargetRate = 0.0f, bool CanBeDisabled = false)
	{
		if(m_Type != Type.None)
		{
			Cancel();
		}

		m_Type = Type.NavToTarget;
		m_Target = Target;
		m_Range = Range;
		m_CompleteAction = CompleteAction;
		m_FailAction = FailAction;
		m_RotateToTargetRate = RotateToTargetRate;
		m_CanBeDisabled = CanBeDisabled;

		// Example: with Range 2 and a target 5 units away, the character runs. At 1 unit it stops,
		// and if no turn is needed (rate 0 or already within 1 degree) the task completes at once.
		Vector3 delta = Target.transform.position - m_CharacterBase.transform.position;
		if(delta.magnitude > Range)
		{
			m_Stage = Stage.Navigating;
			m_CharacterBase.RunToTarget(m_Target.transform.position);
		}
		else if(InitialiseRotateToTarget(delta) == false)
		{
			Complete();
			return;
		}
	}

	public void ChangeTarget(GameObject Target)
	{
		if(m_Type == Type.None)
		{
			return;
		}

		// Only the object is swapped; RunToTarget is not re-issued here.
		m_Target = Target;
	}

	public void InitialiseQueuedAbility(GameObject Target, AbilityHandler _AbilityHandler, System.Action CompleteAction, System.Action FailAction, bool LeftHand)
	{
		if(m_Type != Type.None)
		{
			Cancel();
		}

		m_Type = Type.QueuedAbility;
		m_Target = Target;
		m_QueuedAbilityHandler = _AbilityHandler;
		m_QueuedLeftHand = LeftHand;
		m_CompleteAction = CompleteAction;
		m_FailAction = FailAction;
		m_Stage = Stage.Navigating;
		m_RotateToTargetRate = 0.0f;
		m_CanBeDisabled = false;

		m_CharacterBase.EnterCombatAndRunToTarget();
		GameEventManager.OnAbilityQueued.Invoke(m_QueuedAbilityHandler, true);
	}

	private void UpdateNavToTarget()
	{
		// With CanBeDisabled set, an inactive target is still followed; only a null or destroyed
		// target cancels.
		if(m_Target == null || (m_CanBeDisabled == false && m_Target.activeInHierarchy == false))
		{
			Cancel();
			return;
		}

		Vector3 delta = m_Target.transform.position - m_CharacterBase.transform.position;

		switch(m_Stage)
		{
			case Stage.Navigating:
			// Once inside range, the task either completes or switches to Rotating.
			if(delta.magnitude < m_Range && InitialiseRotateToTarget(delta) == false)
			{
				Complete();					
			}
			break;

			case Stage.Rotating:
			// Recomputed every frame so a moving target is tracked; the turn itself is applied
			// through ApplyDesintationYRot.
			m_DestinationYRot = Framework.Vector3Ext.GetYAngle(delta);
			float angleDelta = Mathf.DeltaAngle(m_CharacterBase.transform.rotation.eulerAngles.y, m_DestinationYRot);
			if(Mathf.Abs(angleDelta) < 1.0f)
			{
				Complete();
			}
			break;
		}
	}

	private bool InitialiseRotateToTarget(Vector3 Delta)
	{
		// Stops running in every case. Returns true only when a turn of 1 degree or more is needed
		// and has been set up.
		m_CharacterBase.CancelRunToTarget();

		if(m_RotateToTargetRate > 0.0f)
		{
			m_DestinationYRot = Framework.Vector3Ext.GetYAngle(Delta);
			float angleDelta = Mathf.DeltaAngle(m_CharacterBase.transform.rotation.eulerAngles.y, m_DestinationYRot);

			if(Mathf.Abs(angleDelta) < 1.0f)
			{
				return false;
			}

			m_Stage = Stage.Rotating;
			return true;
		}

		return false;
	}

	private void UpdateQueuedAbility()
	{
		if(m_Target == null || m_Target.activeInHierarchy == false)
		{
			Cancel();
			return;
		}

		// OutOfRange keeps the task waiting while the character runs; any other status that is not
		// Available cancels it.
		AbilityStatus status = m_CharacterBase.CombatHandler().IsAbilityAvailable(m_QueuedAbilityHandler, false, false, false, true);

		if(status == AbilityStatus.Available)
		{
			GameEventManager.OnAbilityQueued.Invoke(m_QueuedAbilityHandler, false);
			m_CharacterBase.CombatHandler().StartCasting(m_QueuedAbilityHandler, m_QueuedLeftHand);
			Complete();
		}
		else if(status != AbilityStatus.OutOfRange)
		{
			Cancel();
		}
	}

	public void Update()
	{
		switch(m_Type)
		{
			case Type.None:
			break;

			case Type.NavToTarget:
			UpdateNavToTarget();
			break;

			case Type.QueuedAbility:
			UpdateQueuedAbility();
			break;
		}
	}
}
