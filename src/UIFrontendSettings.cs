/*
 * Runs the settings menu. It syncs the music and effects sliders with the audio manager and saves
 * the volumes to PlayerPrefs when the menu closes, if a slider moved. It also runs a screen-scale
 * picker whose toggles index into the resolutions array. Start loads BuildInfo.json from streaming
 * assets asynchronously, and rx formats it into the text that ShowVersionDialog displays, so the
 * dialog does nothing until that load returns. Applying a resolution fades to black, then saves
 * the scale and fades back in from the fade callback.
 */
using Framework; // For FloatExt.IsApproximately
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFrontendSettings : MonoBehaviour
{
    public GameObject   m_ScreenResolutionCanvas;
    public Toggle[]     m_ResolutionToggles;
    public Slider       m_musicslider;
    public Slider       m_sfxslider;
    public Button       m_ThirdPartyLoginButton;
    public Text         m_ThirdPartyLoginButtonText;
    /// <summary>
    /// Screen scale factors, index-matched to m_ResolutionToggles; resolutionindex selects one.
    /// </summary>
    private float[]     resolutions = {0.6666667f, 0.75f, 1f};

    // Private variables
    private int     resolutionindex;
    private float   m_musicvolume;
    private float   m_sfxvolume;
    private bool    volumechanged;
    private BuildInfo buildInfo;
    private string  m_buildinfotext;


    private void Start()
    {
        var path = Path.Combine( Application.streamingAssetsPath, "BuildInfo.json" );
        StreamingAssetsAsyncLoader.LoadAsset( path, rx );
    }


    public void ShowVersionDialog()
    {
        if ( m_buildinfotext != null )
            UIPopupDialog.ShowDialog( "BUILD INFO", m_buildinfotext, UIPopupDialog.DialogMode.Ok );
    }

    /// <summary>
    /// Called when the menu is shown.
    /// </summary>
    public void OnEnable()
    {
        m_musicvolume = GameCoreClient.AudioManager.MasterMusicVolume;
        m_musicslider.value = m_musicvolume;

        m_sfxvolume = GameCoreClient.AudioManager.MasterSFXVolume;
        m_sfxslider.value = m_sfxvolume;

        volumechanged = false;

        bool showThirdPartyAuth = false;
        showThirdPartyAuth = true;
        m_ThirdPartyLoginButtonText.text = AccountLinkingUI.GetText( AccountLinkingUI.AccountLinkingUIText.Button_LinkToGooglePlay );

        // GetInt returns 0 for a missing key, so the button stays hidden unless the preference was
        // saved as nonzero.
        if (PlayerPrefs.GetInt("RejectedThirdPartyAuth") == 0)
        {
            showThirdPartyAuth = false;
        }
        m_ThirdPartyLoginButton.gameObject.SetActive( showThirdPartyAuth );
    }

    /// <summary>
    /// Called when the menu is hidden.
    /// </summary>
    public void OnDisable()
    {
        // Writes only if a slider handler ran during this showing; volumes are already applied
        // live to the audio manager, so this only persists them.
        if (volumechanged == true)
        {
            PlayerPrefs.SetFloat("MasterMusicVolume", m_musicvolume);
            PlayerPrefs.SetFloat("MasterSFXVolume", m_sfxvolume);
            volumechanged = false;
        }
    }

    public void OnMusicVolumeChanged()
    {
        m_musicvolume = m_musicslider.value;
        GameCoreClient.AudioManager.MasterMusicVolume = m_musicvolume;
        volumechanged = true;
    }

    public void OnSFXVolumeChanged()
    {
        m_sfxvolume = m_sfxslider.value;
        GameCoreClient.AudioManager.MasterSFXVolume = m_sfxvolume;
        volumechanged = true;
    }

    public void SetResolutionTab()
    {
        // Simulates a pointer click on the toggle at resolutionindex, so it acts as if the user
        // had picked it.
        ExecuteEvents.Execute<IPointerClickHandler>( m_ResolutionToggles[resolutionindex].gameObject, new PointerEventData( EventSystem.current ), ExecuteEvents.pointerClickHandler );
    }

    public void SetResolutionIndex( int index )
    {
        // A call for a toggle that is off leaves the index unchanged.
        if ( m_ResolutionToggles[index].isOn ) 
            resolutionindex = index;
    }

    public void ApplyResolutionChange()
    {
        UIFader.FadeToBlack( UIFader.FadeType.Misc1, SetResolution );
    }

    public void SetResolution()
    {
        GraphicsUtil.SetSavedScreenScale( resolutions[resolutionindex] );

        ShowResolutionDialog( false );

        UIFader.FadeFromBlack( UIFader.FadeType.Misc1 );
    }

    public void ShowResolutionDialog( bool bShow )
    {
        UIHelpers.ShowGameObject( m_ScreenResolutionCanvas, bShow );

        if ( bShow == true )
        {
            float resScale = GraphicsUtil.ScreenScale;

            // There is no break, and if nothing matches, resolutionindex keeps its previous value;
            // a scale of 0.75, for example, picks index 1.
            for ( int iter = 0; iter < resolutions.Length; ++iter )
            {
                if ( FloatExt.IsApproximately( resScale, resolutions[iter] ) == true )
                    resolutionindex = iter;
            }

            SetResolutionTab();
        }
    }

    public void LinkAccount()
    {
        AccountLinkingUI.ShowAccountLinkingUI();
    }

    public void ThirdPartyLogin()
    {
        AccountLinkingUI.ShowLoginToThirdPartyUI();
    }

    void rx( string fileContents )
    {
        // A null result is shown as placeholder text instead of build details.
        if ( fileContents == null )
        {
            m_buildinfotext = "Editor Mode?";
            return;
        }

        var buildInfo = JsonConvert.DeserializeObject<BuildInfo>( fileContents, new JavaScriptDateTimeConverter() );

        Debug.Log( $"BuildInfo: Branch -> "        + buildInfo.branch );
        Debug.Log( $"BuildInfo: Commit -> "        + buildInfo.commitId );
        Debug.Log( $"BuildInfo: BuildTime -> "     + buildInfo.buildTime );
        Debug.Log( $"BuildInfo: Unity Build Version -> "            + buildInfo.unityVersion );

        // Produces two lines: branch, the first eight characters of the commit and the app
        // version, then the engine version and the build time.
        m_buildinfotext = $"{buildInfo.branch}:{buildInfo.commitId.Substring(0,8)} ({Application.version})\n" +
            $"{buildInfo.unityVersion} {buildInfo.buildTime}";
    }

}
