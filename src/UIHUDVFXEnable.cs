/*
 * Launches a set of UIFXSprite effects that travel from a source RectTransform to a destination,
 * and passes three bar effects through to UIVfx. Element 0 of m_VfxToEnable is special: InitVFX
 * takes the canvas from it, and the world-position overload moves its RectTransform so it serves
 * as the shared source.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHUDVFXEnable : MonoBehaviour
{
    public UIFXSprite[]         m_VfxToEnable;
    private RectTransform       m_canvasrect;

    public void EnableHealthBarFX()
    {
        UIVfx._DoHealthbarVFX();
    }

    public void EnableManaBarFX()
    {
        UIVfx._DoManabarVFX();
    }

    public void EnableXPBarFX()
    {
        UIVfx._DoXPbarVFX();
    }

    public void InitVFX()
    {
        for ( int iter = 0; iter < m_VfxToEnable.Length; ++iter )
            m_VfxToEnable[iter].AllocateParticles();

        m_canvasrect = m_VfxToEnable[0].canvas.gameObject.GetComponent<RectTransform>();
    }

    public void EnableVFX( RectTransform source, RectTransform dest )
    {
        for( int iter = 0; iter < m_VfxToEnable.Length; ++iter )
        {
            m_VfxToEnable[iter].SourcePos = source;
            m_VfxToEnable[iter].DestPos = dest;

            // Element 0 keeps its own lifetime; every other sprite gets one from the
            // source-to-dest distance, passing 0.6 and 1.1.
            if ( iter != 0 )
                m_VfxToEnable[iter].SetLifetimeBasedOnDistance(0.6f, 1.1f);

            m_VfxToEnable[iter].InitParticles();
            m_VfxToEnable[iter].gameObject.SetActive(true);
        }
    }

    public void EnableVFX( Vector3 worldpos, RectTransform dest )
    {
        // Lazy first-use setup; m_canvasrect also acts as the flag that InitVFX has run.
        if( m_canvasrect == null )
        {
            InitVFX();
        }

        RectTransform source = m_VfxToEnable[0].rectTransform;
        source.anchoredPosition = UIHelpers.WorldPosToCanvasPos( worldpos, m_canvasrect );

        for (int iter = 0; iter < m_VfxToEnable.Length; ++iter)
        {
            m_VfxToEnable[iter].SourcePos = source;
            m_VfxToEnable[iter].DestPos = dest;

            if ( iter != 0 )
                m_VfxToEnable[iter].SetLifetimeBasedOnDistance( 0.6f, 1.1f );

            m_VfxToEnable[iter].InitParticles();
            m_VfxToEnable[iter].gameObject.SetActive( true );
        }
    }
}
