/*
 * Turns a UI image into a virtual joystick. A press fixes an origin in the local space of
 * activeArea, and drags update current. UpdatePad turns the offset into a direction whose length
 * is 0 inside the dead zone and rises to 1 at the pad's edge, then sends it to InputHub under id
 * together with the touch's finger id. The pad area follows a finger that drags past its half-size
 * and is clamped inside activeArea. A release, the pointer leaving, or Update losing the tracked
 * touch zeroes the joystick and swaps the active visuals for the idle one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework;

// Place it on image that will be used as joystic thumb pad
public class UIThumbPad : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler,IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// Selects which InputHub virtual joystick this pad drives.
    /// </summary>
    [Range(0, 1)]
    public int id;
    public MaskableGraphic joyimage1;
    public MaskableGraphic joyimage2;
    public MaskableGraphic joyimage3;

    /// <summary>
    /// Measured as a fraction of the pad's half-size, where 1 is the pad's edge.
    /// </summary>
    public float deadZone = 0.25f;
    /// <summary>
    /// Set while a pointer owns the pad.
    /// </summary>
    private bool isActive = false;
    /// <summary>
    /// Set once, during a press, when the offset first passes the dead zone. It stays set until the
    /// release.
    /// </summary>
    private bool inputActive = false;

    private int pointerId;

    /// <summary>
    /// The touch finger matched each frame by IsTouchStillValid. A value of -1 means no touch is
    /// tracked.
    /// </summary>
    int fingerid = -1;

    private Vector2 origin;
    private RectTransform activeArea;
    private RectTransform thumbPadArea;
    Vector2 current;
    Vector3[] canvasCorners = new Vector3[4];

    List<RaycastResult> m_RaycastResults = new List<RaycastResult>();

    void OnEnable()
    {
        activeArea = transform as RectTransform;
        // thumbPadArea comes from a UIEmptyImage under the first child. UpdatePad and
        // ShowVirtualJoysticks use it without a null check.
        UIEmptyImage image = transform.GetChild(0).GetComponentInChildren<UIEmptyImage>();
        if (image != null)
        {
            thumbPadArea = image.transform as RectTransform; ;
        }
        isActive =inputActive = false;
        GameCoreClient.InputHub.SetVirtualJoystick(id, Vector2.zero, -1, false);
    }

    void OnDisable()
    {
        GameCoreClient.InputHub.SetVirtualJoystick(id, Vector2.zero, -1, false);
    }

    public void Update()
    {
        // This also runs when no finger is tracked, including before any press and during mouse
        // input, so the idle visual is applied on each such frame.
        if (!IsTouchStillValid())
        {
            HideVirtualJoysticks(true);
        }
    }

    public bool IsTouchStillValid()
    {
        bool found = false;
        if (fingerid >= 0)
        {
            for (int i = 0; i < Input.touchCount; ++i)
            {
                 Touch touch = Input.GetTouch(i);
                 if (touch.fingerId == fingerid)
                 {
                     found = true;
                     break;
                 }
            }
        }
        return found;
    }

    void UpdatePad(PointerEventData eventData)
    {
        // The origin is dragged along so the finger never sits further than the half-size from it.
        // Example: half-size 50, origin.x 0 and current.x 80 give delta 80, so origin.x becomes
        // 30.
        Vector2 size = thumbPadArea.sizeDelta / 2;
        Vector2 recip = size.Reciprocal();
        Vector2 dir = Vector2.zero;

        Vector2 delta = (current - origin);

        if (delta.x < -size.x)
        {
            origin.x += delta.x + size.x;
        }
        else if (delta.x > size.x)
        {
            origin.x += delta.x - size.x;
        }

        if (delta.y < -size.y)
        {
            origin.y += delta.y + size.y;
        }
        else if (delta.y > size.y)
        {
            origin.y += delta.y - size.y;
        }

        activeArea.GetLocalCorners(canvasCorners);

        // Corners 0 and 2 are the bottom-left and top-right of activeArea. Shrinking them by size
        // keeps the whole pad inside the area.
        thumbPadArea.localPosition = origin.Clamp(canvasCorners[0].ToVector2() + size, canvasCorners[2].ToVector2() - size);

        delta = current - origin;

        // Multiplying by the reciprocal maps the pad's edge to 1. Example: with deadZone 0.25, mag
        // 0.625 rescales to (0.625-0.25)/0.75 = 0.5.
        dir = (delta).Mul(recip);
        float mag = dir.magnitude;
        if (mag < deadZone)
        {
            dir = Vector2.zero;
        }
        else
        {
            dir = dir.normalized * ((mag - deadZone) / (1 - deadZone));
            inputActive = true;
        }

        // After the dead zone has been passed once, the visuals keep updating even if the finger
        // returns inside it.
        if (inputActive)
        {
            ShowVirtualJoysticks(mag, origin, current);
        }

        dir = dir.Clamp(-1, 1);
        int ptrid = eventData.pointerId;
        fingerid = -1;
        // Input is sent only for touch pointers, which have non-negative ids. Mouse pointers use
        // negative ids, so they leave fingerid at -1.
        if (ptrid >= 0 && pointerId < Input.touchCount)
        {
            
           fingerid = Input.GetTouch(eventData.pointerId).fingerId;
           GameCoreClient.InputHub.SetVirtualJoystick(id, dir, fingerid , inputActive);
        }
    }

    /// <summary>
    /// The thumb is placed along the offset's angle at magnitude times half the pad width, capped
    /// at that half width. Example: magnitude 0.5 and width 100 place it 25 units from origin.
    /// </summary>
    public void ShowVirtualJoysticks(float magnitude, Vector2 origin, Vector2 current)
    {
        float maxdim = thumbPadArea.sizeDelta.x * 0.5f;


        if (magnitude < deadZone)
        {
            magnitude = 0.0f;
        }

        Vector2 delta = current - origin;

        float ang = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

        float mag = Mathf.Clamp(magnitude * maxdim, 0.0f, maxdim);

        Vector2 newthumbpos = GetCirclePosition(ang, mag);


        UIHelpers.ShowGameObject(joyimage1.gameObject, true);
        joyimage1.transform.localPosition = thumbPadArea.localPosition;
        UIHelpers.ShowGameObject(joyimage2.gameObject, true);
        joyimage2.transform.localPosition = origin + newthumbpos;
        UIHelpers.ShowGameObject(joyimage3.gameObject, false);
    }


    /// <summary>
    /// joyimage1 and joyimage2 are the active base and thumb. showinactive decides whether the idle
    /// joyimage3 is shown instead.
    /// </summary>
    public void HideVirtualJoysticks(bool showinactive)
    {
        UIHelpers.ShowGameObject(joyimage1.gameObject, false);
        UIHelpers.ShowGameObject(joyimage2.gameObject, false);
        UIHelpers.ShowGameObject(joyimage3.gameObject, showinactive);

    }

    /// <summary>
    /// Converts an angle in degrees to a unit vector and scales it by radius.
    /// </summary>
    Vector2 GetCirclePosition(float ang, float radius)
    {
        ang *= Mathf.Deg2Rad;

        float radAngle = ang;
        Vector3 circlePosition = new Vector2(Mathf.Cos(radAngle), Mathf.Sin(radAngle)).normalized;
        circlePosition *= radius;

        return circlePosition;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Only the first pointer is accepted. Later presses are ignored until that pointer is
        // released or leaves.
        if (!isActive)
        {
            isActive = true;
            inputActive = false;
            pointerId = eventData.pointerId;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(activeArea, eventData.position, eventData.pressEventCamera, out origin);
            current = origin;
            UpdatePad(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isActive && (pointerId == eventData.pointerId))
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(activeArea, eventData.position, eventData.pressEventCamera, out current);
            UpdatePad(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A press that never passed the dead zone, or a pointer other than the owner, counts as a
        // tap. It is forwarded as a click to the second raycast hit, the object just below the
        // topmost one.
        if (inputActive == false || pointerId != eventData.pointerId)
        {
            EventSystem.current.RaycastAll(eventData, m_RaycastResults);
            if (m_RaycastResults.Count > 1)
            {
                ExecuteEvents.Execute<IPointerClickHandler>(m_RaycastResults[1].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            }
        }

        if ( (isActive && (pointerId == eventData.pointerId)))
        {
            GameCoreClient.InputHub.SetVirtualJoystick(id, Vector2.zero, -1, false);
            HideVirtualJoysticks(true);
            isActive = false;
            inputActive = false;
        }

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The last owning pointer can take the pad back when it re-enters while dragging. The
        // origin is kept from the earlier press.
        if (!isActive && (pointerId == eventData.pointerId))
        {
            if (eventData.dragging)
            {
                isActive = true;
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (isActive && (pointerId == eventData.pointerId))
            {
            GameCoreClient.InputHub.SetVirtualJoystick(id, Vector2.zero, -1, false);
            HideVirtualJoysticks(false);
            isActive = false;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }
}
