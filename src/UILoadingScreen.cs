/*
 * Shows or hides a loading canvas. Showing it stops all audio and loads a sprite from Resources
 * into each configured image. Hiding it, when the canvas is active, fades in from black, and once
 * the fade ends it clears those sprites and unloads unused assets.
 */
using UnityEngine;
using UnityEngine.UI;

using Framework;

public class UILoadingScreen : MonoBehaviour
{
	public GameObject m_canvas;
    public string[] resources;
    public Image[] images;

	public void Show(bool show)
	{
		if (show)
		{
			// Loading up a game - stop all the music!
			GameCoreClient.AudioManager.StopAllAudio();

            LoadAssets();
		}
		else
		{
			if ( m_canvas.activeInHierarchy)
			{
                UIFader.FadeFromBlack(UIFader.FadeType.Circle, UnloadAssets);
			}
		}

		UIHelpers.ShowGameObject(m_canvas, show);
	}

	public void HideLoadingScreenDelayed()
	{
		// The method is found by its name string, so renaming Hide without changing this string
		// stops the delayed hide.
		Invoke("Hide", 0.5f);
	}

	private void Hide()
	{
		Show(false);
	}

    private void LoadAssets()
    {
        if (!ArrayExt.IsNullOrEmpty(images))
        {
            for (int i = 0; i < images.Length; ++i)
            {
                if (images[i] != null)
                {
                    // resources is read at the same index as images, so it needs at least as many
                    // entries.
                    images[i].sprite = Resources.Load<Sprite>(resources[i]);
                }
            }
        }
    }

    private void UnloadAssets()
    {
        if (!ArrayExt.IsNullOrEmpty(images))
        {
            for (int i = 0; i < images.Length; ++i)
            {
                if (images[i] != null)
                {
                    images[i].sprite = null;
                }
            }

            Resources.UnloadUnusedAssets();
        }
    }
}
