/*
 * Calls static methods on an Android Java helper class through a JNI wrapper that is created on
 * first use.
 */
using UnityEngine;

public class NativeHelpers : MonoSingleton<NativeHelpers>
{

    /// <summary>
    /// Static, so every instance shares the single wrapper.
    /// </summary>
    private static AndroidJavaClass nativeHelpersClass = null;

    public AndroidJavaClass GetNativeHelpers()
    {
        if (nativeHelpersClass == null)
        {
            // The calling thread is attached to the Java VM before the class is looked up.
            AndroidJNI.AttachCurrentThread();
            nativeHelpersClass = new AndroidJavaClass("com.zalvatro.nativehelpers.NativeHelpers");
        }

        return nativeHelpersClass;
    }

    public bool CanOpenURL(string url)
    {
        return GetNativeHelpers().CallStatic<bool>("canOpenURL", url);
    }

    public string GetDeviceID()
    {
        return GetNativeHelpers().CallStatic<string>("getAndroidID");
    }

    public bool UseAndroidExpansionFiles()
    {
        return GetNativeHelpers().CallStatic<bool>("useObb");
    }
}    
