using System;
using Framework;
using UnityEngine;

// ReSharper disable once CheckNamespace

/// <summary>
/// A behaviour added by the Unity Inspector (Editor) to a new template AudioSource, which the run-time AquiferManager looks for when validating a template.
/// </summary>
/// <seealso cref="AquiferTemplateAudioSourceAttribute"/>
[RequireComponent(typeof(AudioSource))]
[AddComponentMenu("")]
public class AquiferTemplateAudioSourceHelper : MonoBehaviour
{
    // we know the client has an AudioSource because RequireComponent tells Unity to fail if it's removed...
    public static void Validate(AudioSource templateAudioSource, Action<string> onError)
    {
        if ((templateAudioSource == null))
        {
            // already reported null error...
            return;
        }

        bool valid = true;

        // Child objects count as invalid too, not only extra components, so the template must be a
        // leaf object.
        if (templateAudioSource.transform.childCount > 0)
        {
            onError("A template AudioSource should be on a GameObject by itself, with no child GameObjects.");
            valid = false;
        }
        var helper = templateAudioSource.GetComponent<AquiferTemplateAudioSourceHelper>();
        // Transform, the AudioSource itself and the helper are the only components allowed; the
        // first other one is reported once and the loop stops.
        foreach (var component in templateAudioSource.GetComponents<Component>())
        {
            if (!((component is Transform) || (component == templateAudioSource) || (component == helper)))
            {
                onError(
                    "A template AudioSource should be on a GameObject by itself, with no other components (except " +
                    typeof(AquiferTemplateAudioSourceHelper).Name + ").");
                valid = false;
                break;
            }
        }
        // Clean-up runs only for a valid template, so an invalid one is left exactly as found.
        if (!valid)
        {
            return;
        }

        // The template is forced active and enabled so that it works when used.
        if (!templateAudioSource.gameObject.activeSelf)
        {
            templateAudioSource.gameObject.SetActive(true);
        }
        if (!templateAudioSource.enabled)
        {
            templateAudioSource.enabled = true;
        }
        // The implicit bool on a Unity object is false for a destroyed object as well as null.
        if (templateAudioSource.clip)
        {
            // there's no need for a template to have a clip...
            templateAudioSource.clip = null;
        }
    }

    public AquiferTemplateAudioSourceHelper()
    {

    }
}
