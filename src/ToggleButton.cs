/*
 * A Toggle whose image shows the pressed colour while it is on and the normal colour while it is
 * off. The colour is updated at Start, after each click and every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToggleButton : Toggle
{
    protected override void Start ()
    {
        base.Start ();
        UpdateColor ();
    }

    void UpdateColor()
    {
        if (isOn == true)
        {
            image.color = colors.pressedColor;
        }
        else
        {
            image.color = colors.normalColor;
        }
    }
    public override void OnPointerClick(PointerEventData eventData)
	{
        base.OnPointerClick (eventData);
        UpdateColor ();
	}



	/// <summary>
	/// Left empty, so entering or leaving with the pointer does not run the base hover handling.
	/// </summary>
	public override void OnPointerEnter(PointerEventData eventData)
	{
	
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
	
	}

    /// <summary>
    /// Updating every frame picks up isOn changes made from code, not only from clicks.
    /// </summary>
    public void Update()
    {
        UpdateColor();
    }
}
