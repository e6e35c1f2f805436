/*
 * Keeps a UI element centered on its parent rect and sized to the parent's width and height,
 * reapplying this every frame and whenever Unity reports a change in the element's rect
 * dimensions.
 */
using UnityEngine;

public class UIInheritParentTransform : MonoBehaviour
{

    public void Update()
    {
        OnRectTransformDimensionsChange();
    }

    protected void OnRectTransformDimensionsChange()
    {
        var rectTransform = transform as RectTransform;

        if (rectTransform != null)
        {
            RectTransform parent = rectTransform.parent as RectTransform;
            if (parent != null)
            {
                // The parent's rect center is in its local space, so TransformPoint converts it to
                // the world position that position expects.
                rectTransform.position = parent.TransformPoint(parent.rect.center);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parent.rect.height);
            }
        }

    }

}
