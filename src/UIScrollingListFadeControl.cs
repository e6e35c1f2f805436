/*
 * Toggles top and bottom edge fades on a scrolling list's materials to match the content's scroll
 * position. On enable it takes the Material pair for m_MaterialIndex from the static arrays in
 * UIMaterialCopy and sets their grid padding once per enable. It then sets the _FadeTop and
 * _FadeBottom flags on both materials from m_Content's local y position. This runs on enable,
 * again on the first Update after enabling, and on every ScrollRect value change.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollingListFadeControl : MonoBehaviour
{
    public RectTransform m_Content;

    public int m_GridPadding = 0;
    public int m_MaterialIndex = 0;

    /// <summary>
    /// Holds the Material object from UIMaterialCopy.m_MatCopy, not a clone, so property writes
    /// land on that array entry's material.
    /// </summary>
    private Material m_MatCopy;
    private Material m_MatCopyGrey;
    private bool m_MatCopied = false;

    private ScrollRect m_scrollrect;

    private bool m_FirstFrame = true;

    void OnEnable()
    {
        // The listener is added only when a ScrollRect sits on this same GameObject; without one,
        // fades change only on enable and the first frame.
        m_scrollrect = gameObject.GetComponent<ScrollRect>();
        if (m_scrollrect != null)
        {
            m_scrollrect.onValueChanged.AddListener(ValueChanged);
        }
        // Clearing the flag makes every enable fetch the materials again and reapply _GridPadding.
        m_MatCopied = false;

        FadeMaterials();
        // Set after the call so that FadeMaterials runs once more in the first Update, using the
        // content position as it is by then.
        m_FirstFrame = true;
    }

    void OnDisable()
    {
        if (m_scrollrect != null)
        {
            m_scrollrect.onValueChanged.RemoveListener(ValueChanged);
            m_scrollrect = null;
        }
    }

    void Update()
    {
        if (m_FirstFrame)
        {
            FadeMaterials();
            m_FirstFrame = false;
        }
    }

    void ValueChanged(Vector2 scrollpos)
    {
        FadeMaterials();
    }

    void FadeMaterials()
    {
        if (!m_MatCopied)
        {
            CopyMaterials();
        }

        if (m_Content != null)
        {
            UpdateMaterials();
        }
    }

    void CopyMaterials()
    {
        if (UIMaterialCopy.m_MatCopy == null)
        {
            return;
        }
        // If this entry is still null, m_MatCopied stays false and the next FadeMaterials call
        // tries again.
        if (UIMaterialCopy.m_MatCopy[m_MaterialIndex] != null)
        {
            m_MatCopy = UIMaterialCopy.m_MatCopy[m_MaterialIndex];
            m_MatCopyGrey = UIMaterialCopy.m_MatCopyGrey[m_MaterialIndex];
            m_MatCopy.SetInt("_GridPadding", m_GridPadding);
            m_MatCopyGrey.SetFloat("_GridPadding", (float)m_GridPadding);
            m_MatCopied = true;
        }
    }

    void UpdateMaterials()
    {
        // Nothing is faded until the shared array exists and the copy has succeeded.
        if (UIMaterialCopy.m_MatCopy == null || !m_MatCopied)
        {
            return;
        }

        // Only the normal material's flags are read, and both materials are written together, so
        // each write happens only when the flag actually changes.
        float FadeTop = m_MatCopy.GetFloat("_FadeTop");
        float FadeBottom = m_MatCopy.GetFloat("_FadeBottom");
        // The top fade is on while the content sits at or above y 0.01, and off once it is
        // scrolled past that.
        if (m_Content.localPosition.y <= 0.01f && FadeTop == 0.0f)
        {
            m_MatCopy.SetFloat("_FadeTop", 1f);
            m_MatCopyGrey.SetFloat("_FadeTop", 1f);
        }
        if (m_Content.localPosition.y > 0.01f && FadeTop == 1.0f)
        {
            m_MatCopy.SetFloat("_FadeTop", 0f);
            m_MatCopyGrey.SetFloat("_FadeTop", 0f);
        }
        // Example: with sizeDelta.y 300, the bottom fade turns on when y reaches 298.99 or more
        // and turns off below that.
        if (m_Content.localPosition.y >= ((RectTransform)m_Content).sizeDelta.y - 1.01f && FadeBottom == 0.0f)
        {
            m_MatCopy.SetFloat("_FadeBottom", 1f);
            m_MatCopyGrey.SetFloat("_FadeBottom", 1f);
        }
        if (m_Content.localPosition.y < ((RectTransform)m_Content).sizeDelta.y - 1.01f && FadeBottom == 1.0f)
        {
            m_MatCopy.SetFloat("_FadeBottom", 0f);
            m_MatCopyGrey.SetFloat("_FadeBottom", 0f);
        }
    }
}
