/*
 * Wraps Unity touch, UI raycasting and accelerometer input into the queries gameplay code polls.
 * Two virtual joystick slots hold a pad vector, finger id and active flag. While the joystick is
 * enabled and its finger is touch 0, the touch queries read touch 1 instead, so the stick's finger
 * does not count as a gameplay tap. The down and up queries can reject touches that land on UI
 * through an EventSystem raycast, which also records the name of the first object hit. Initialise
 * must run before any joystick accessor, and CalibrateDevice before tilt input is read.
 */
using Framework;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[System.Serializable]
public class InputHub {

    /// <summary>
    /// State of one on-screen stick, written by SetVirtualJoystick and read through the
    /// index-clamped getters.
    /// </summary>
    public class VirtualJoystick
    {
        public Vector2 m_pad;
        public int m_fingerId;
        public bool m_active;
    }

    /// <summary>
    /// Static, so every InputHub instance shares both flags.
    /// </summary>
    private static bool _IsJoystickEnabled = false;
    private static bool _AllowBackOnNavMesh = true;
    /// <summary>
    /// While true, GetTouchDown, GetTouchUp and GetTouch all report false, but GetTouchPosition
    /// still returns the live position.
    /// </summary>
    public bool inputEaten = false;
    /// <summary>
    /// Reused across raycasts and created on first use, so each UI check does not allocate a new
    /// list and pointer event.
    /// </summary>
    List<RaycastResult> m_RaycastResults;
    PointerEventData m_pointerData;
    /// <summary>
    /// The slots start as nulls; Initialise replaces the array and fills both slots.
    /// </summary>
    VirtualJoystick[] m_VirtualJoystick = new VirtualJoystick[2];
    Matrix4x4 m_CalibrationMatrix;

    public string SelectedGameObjectName { get; private set; }

    public Vector2 GetVirtualJoystick(int index)
    {
        // An out-of-range index reads the nearest slot, for example 5 reads slot 1 and -1 reads
        // slot 0, instead of throwing.
        index = Mathf.Clamp(index, 0, m_VirtualJoystick.Length - 1);
        return m_VirtualJoystick[index].m_pad;
    }

    public int GetVirtualJoystickFingerID(int index)
    {
        index = Mathf.Clamp(index, 0, m_VirtualJoystick.Length - 1);
        return m_VirtualJoystick[index].m_fingerId;
    }

    public bool GetVirtualJoystickActive(int index)
    {
        index = Mathf.Clamp(index, 0, m_VirtualJoystick.Length - 1);
        return m_VirtualJoystick[index].m_active;
    }

    public void SetVirtualJoystick(int index, Vector2 pos, int fingerid, bool active)
    {
        index = Mathf.Clamp(index, 0, m_VirtualJoystick.Length-1);
        m_VirtualJoystick[index].m_pad = pos;
        m_VirtualJoystick[index].m_fingerId = fingerid;
        m_VirtualJoystick[index].m_active = active;
    }

    [Expose ("Controls")]
    public static bool IsJoystickEnabled
    {
        get { return _IsJoystickEnabled; }
        // Besides storing the flag, the setter passes the new state to UIProxy.
        set { _IsJoystickEnabled = value; UIProxy.DebugEnableVirtualJoystick(_IsJoystickEnabled); }
    }

    [Expose ("Controls")]
    public static bool AllowBackOnNavMesh
    {
        get { return _AllowBackOnNavMesh; }
        set { _AllowBackOnNavMesh = value; }
    }

    public void Initialise()
    {
        m_VirtualJoystick = new VirtualJoystick[2];
        m_VirtualJoystick[0] = new VirtualJoystick();
        m_VirtualJoystick[1] = new VirtualJoystick();
        Debug.Log("height: " + Screen.height.ToString() + " width: " + Screen.width.ToString());
        // The threshold changes only when either dimension exceeds 1920; otherwise it keeps
        // whatever value it already had.
        if (Screen.height > 1920 || Screen.width > 1920)
        {
            UIDebug.DragThreshhold = 50;
        }
    }

    /// <summary>
    /// Picks which touch the queries read. It returns 1 only when the joystick is enabled, slot 0
    /// is active, at least two touches exist and touch 0 belongs to the stick's finger. For
    /// example, holding the stick and then tapping elsewhere makes the tap touch 1, so it is
    /// reported.
    /// </summary>
    private int GetTouchIndex()
    {
        int TouchIndex = 0;
        if (IsJoystickEnabled && Input.touchCount > 1 && GetVirtualJoystickActive(0))
        {
            if (Input.GetTouch(0).fingerId == GetVirtualJoystickFingerID(0))
            {
                TouchIndex = 1;
            }
        }
        return TouchIndex;
    }

    public Vector2 GetLeftPad()
    {
        return m_VirtualJoystick[0].m_pad;
    }

    public bool GetTouchDown(bool CheckUI = true)
    {
        if (inputEaten)
        {
            return false;
        }

        int TouchIndex = GetTouchIndex();

        // Index 1 is chosen only when two or more touches exist, so GetTouch(TouchIndex) stays in
        // range whenever this check passes.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(TouchIndex).phase == TouchPhase.Began)
            {
                if (CheckUI)
                {
                    // IsTouchOverUI picks its touch again through GetTouchIndex, so it tests the
                    // same touch whose phase was just read.
                    if (IsTouchOverUI())
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        return false;
    }

    public bool GetTouchUp(bool CheckUI = true)
    {
        if (inputEaten)
        {
            return false;
        }

        int TouchIndex = GetTouchIndex();

        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(TouchIndex).phase == TouchPhase.Ended)
            {
                if (CheckUI)
                {
                    if (IsTouchOverUI())
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        return false;
    }

    public bool GetTouch()
    {
        if (inputEaten)
        {
            return false;
        }

        int TouchIndex = GetTouchIndex();

        if (Input.touchCount > 0)
        {
            // Ended and Canceled phases count as not touching.
            if (Input.GetTouch(TouchIndex).phase == TouchPhase.Began ||
                Input.GetTouch(TouchIndex).phase == TouchPhase.Moved ||
                Input.GetTouch(TouchIndex).phase == TouchPhase.Stationary)
            {
                return true;
            }
        }

        return false;
    }

    public Vector2 GetTouchPosition()
    {
        if (Input.touchCount > 0)
        {
            int TouchIndex = GetTouchIndex();
            return Input.GetTouch(TouchIndex).position;
        }

        // With no touches the position is the zero vector, and IsTouchOverUI then raycasts at the
        // screen corner.
        return Vector2.zero;
    }

    /// <summary>
    /// With the joystick on, a control-relative press fires when the tracked touch is released. The
    /// matching up query then always reports false.
    /// </summary>
    public bool GetControlRelativeTouchDown(bool CheckUI = true)
    {
        if (IsJoystickEnabled)
        {
            return GetTouchUp(CheckUI);
        }
        else
        {
            return GetTouchDown(CheckUI);
        }
    }

    public bool GetControlRelativeTouchUp(bool CheckUI = true)
    {
        if (IsJoystickEnabled)
        {
            return false;
        }
        else
        {
            return GetTouchUp(CheckUI);
        }
    }

    public bool IsTouchOverUI()
    {
        Vector2 pos = GetTouchPosition();
        return _IsTouchOverUI(pos);
    }

	private bool _IsTouchOverUI(Vector2 pos)
	{
        // Cleared on every call, so the name is set only when the latest raycast hit an object.
        SelectedGameObjectName = null;

        EventSystem current = EventSystem.current;

        if (current == null)
        {
            return false;
        }

        if (m_RaycastResults == null)
        {
            m_RaycastResults = new List<RaycastResult>();
        }
        if (m_pointerData == null)
        {
            m_pointerData = new PointerEventData(current);
        }

        m_pointerData.pointerId = -1;

        m_pointerData.position = pos;

		current.RaycastAll (m_pointerData, m_RaycastResults);

        // When the joystick is enabled but not being held, a touch whose only hit is the joypad
        // container is not counted as UI. Such swipes therefore pass through to gameplay. The name
        // comparison ignores case.
        bool PointerInJoypadContainerOnly = false;
        if(_IsJoystickEnabled && GetVirtualJoystickActive(0) == false)
        {
            PointerInJoypadContainerOnly = true;
        }

        if (m_RaycastResults.Count > 0)
        {
            //blocking our navmesh swipes?
            if(PointerInJoypadContainerOnly && m_RaycastResults.Count == 1)
            {
                if (string.Compare(m_RaycastResults[0].gameObject.name, "VirtualJoypadContainer", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return false;
                }
            }

            // Only the first result's name is recorded, and the method returns true even if that
            // object is null.
            if (m_RaycastResults[0].gameObject != null)
            {
                SelectedGameObjectName = m_RaycastResults[0].gameObject.name;
            }

            return true;
		}

		return false;
	}

    public void CalibrateDevice()
    {
        // Builds the rotation that carries straight down the screen axis (0,0,-1) onto the current
        // gravity reading. Its inverse maps this held pose back to that axis, so later readings
        // are relative to it. Until this runs the matrix is the default all-zero struct, and tilt
        // reads come out as zero.
        Vector3 accelerationSnapshot = Input.acceleration;
        Quaternion rotateQuaternion = Quaternion.FromToRotation(new Vector3(0.0f, 0.0f, -1.0f), accelerationSnapshot);
        Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, rotateQuaternion, new Vector3(1.0f, 1.0f, 1.0f));
        m_CalibrationMatrix = matrix.inverse;
    }

    Vector3 GetAccelerometer()
    {
        // MultiplyVector applies only the rotation part of the matrix, ignoring translation.
        Vector3 accel = m_CalibrationMatrix.MultiplyVector(Input.acceleration);
        return accel;
    }

    public Vector2 GetDeviceInputXY()
    {
        float deadZone = MiniGameManager.DeviceDeadZone;
        Vector3 calibratedAccelerometerDirection = GetAccelerometer();

        // Values inside the dead zone become 0, and values outside are rescaled so the output
        // starts from 0 at its edge. With deadZone 0.1, an x of 0.55 becomes (0.55 - 0.1) / 0.9 =
        // 0.5, and an x of -0.05 becomes 0.
        if (Mathf.Abs(calibratedAccelerometerDirection.x) < deadZone)
        {
            calibratedAccelerometerDirection.x = 0;
        }
        else
        {
            calibratedAccelerometerDirection.x = (calibratedAccelerometerDirection.x < 0) ?
                (calibratedAccelerometerDirection.x + deadZone) / (1 - deadZone) :
                (calibratedAccelerometerDirection.x - deadZone) / (1 - deadZone);
        }

        if (Mathf.Abs(calibratedAccelerometerDirection.y) < deadZone)
        {
            calibratedAccelerometerDirection.y = 0;
        }
        else
        {
            calibratedAccelerometerDirection.y = (calibratedAccelerometerDirection.y < 0) ?
                (calibratedAccelerometerDirection.y + deadZone) / (1 - deadZone) :
                (calibratedAccelerometerDirection.y - deadZone) / (1 - deadZone);
        }

        // Sensitivity scales the values before clamping to [-1, 1], and y is negated before its
        // clamp. The Vector3 returns as a Vector2, so z is dropped.
        calibratedAccelerometerDirection *= MiniGameManager.DeviceSensitivity;
        calibratedAccelerometerDirection.x = Mathf.Clamp(calibratedAccelerometerDirection.x, -1.0f, 1.0f);
        calibratedAccelerometerDirection.y = Mathf.Clamp(-calibratedAccelerometerDirection.y, -1.0f, 1.0f);
        return calibratedAccelerometerDirection;
    }
}
