/*
 * Each frame, shows objToCull only while CamPos is behind or beside this transform's forward
 * direction, or only while in front when back is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UICanvasCull : MonoBehaviour
{
    public Transform CamPos;
    public GameObject objToCull;
    public bool back;

	private void Update ()
	{
        var dot = Vector3.Dot(transform.forward, (CamPos.position - transform.position).normalized);
        var show = dot <= 0f;
        if(back)
            show = !show;
        UIHelpers.ShowGameObject(objToCull, show);
    }
}
