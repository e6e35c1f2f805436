/*
 * Draws the device type, name, model, memory and graphics capabilities as immediate-mode GUI
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class Info : MonoBehaviour
{
    void OnGUI()
	{
	    GUILayout.Label(SystemInfo.deviceType.ToString());
	    GUILayout.Label(SystemInfo.deviceName);
	    GUILayout.Label(SystemInfo.deviceModel);
	    GUILayout.Label("RAM: " + SystemInfo.systemMemorySize.ToString() + "MB");
	    GUILayout.Label(SystemInfo.graphicsDeviceType.ToString());
	    GUILayout.Label(SystemInfo.graphicsDeviceName);


	    GUILayout.Label("supportsImageEffects: " + SystemInfo.supportsImageEffects.ToString());
	    GUILayout.Label("supportsInstancing: " + SystemInfo.supportsInstancing.ToString());
	    GUILayout.Label("supportsShadows: " + SystemInfo.supportsShadows.ToString());
	    GUILayout.Label("supportsSparseTextures: " + SystemInfo.supportsSparseTextures.ToString());

    }

    public void Toggle()
	{
		// A disabled component no longer receives OnGUI, so Toggle shows or hides the labels.
		enabled = !enabled;
	}
}
