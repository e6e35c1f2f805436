/*
 * Builds an Android Bundle through JNI. Each Put method forwards one key and value to the wrapped
 * Java object. The icon and sound helpers first read a resource id by reflection from a generated
 * R class. GetBundle hands the filled Java object to a caller such as a notification request.
 */
using UnityEngine;

public class BundleWrapper {
	AndroidJavaObject bundle;

    public BundleWrapper()
    {
        bundle = new AndroidJavaObject("android.os.Bundle");
    }

    public void PutString(string key, string value)
    {
        bundle.Call("putString", key, value);
    }

    public void PutBoolean(string key, bool value)
    {
        bundle.Call("putBoolean", key, value);
    }

    public void PutInt(string key, int value)
    {
        bundle.Call("putInt", key, value);
    }

    public void PutIntArray(string key, int[] value)
    {
        bundle.Call("putIntArray", key, value);
    }

    public void PutLongArray(string key, long[] value)
    {
        bundle.Call("putLongArray", key, value);
    }

    /// <summary>
    /// The id is the static int field named assetName on the nested drawable class of packageName's
    /// R class. It is stored as a plain int, so the receiver gets a resource id and not an image.
    /// </summary>
    public void PutIcon(string key, string packageName, string assetName)
    {
        AndroidJavaClass R_drawable = new AndroidJavaClass(packageName + ".R$drawable");
        int id = R_drawable.GetStatic<int>(assetName);

        PutInt(key, id);
    }

    public void PutSoundUri(string key, string appPackageName, string resourcePackageName, string assetName)
    {
        AndroidJavaClass R_raw = new AndroidJavaClass(resourcePackageName + ".R$raw");
        int id = R_raw.GetStatic<int>(assetName);

        PutString(key, "android.resource://" + appPackageName + "/" + id);
    }

    public AndroidJavaObject GetBundle()
    {
        return bundle;
    }
}
