/*
 * Maps the running platform to a short name; any platform not listed, editors included, returns
 * null.
 */
using UnityEngine;

public class Platform
{
    public static string Name()
	{
		switch( Application.platform )
		{
            case RuntimePlatform.Android:		return "Android";
            case RuntimePlatform.IPhonePlayer:	return "iOS";
            case RuntimePlatform.WindowsPlayer:	return "Windows";
            case RuntimePlatform.OSXPlayer:		return "OSX";
        }

        return null;
    }
}
