// Stand-in for the native card-recognition library "fusiontag": the starter's side of it. Install points
// the game's import ("fusiontag-android-armv7") at the stand-in built from fusiontag.c; the other calls
// set what the library answers: the card that the next recognition finds, and the object it tracks.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

public static class FusionTagLibrary
{
    /// <summary>The library name that the game imports.</summary>
    public const string ImportedName = "fusiontag-android-armv7";
    const string StandInName = "fusiontag";
    static bool s_Installed;

    /// <summary>Loads the stand-in wherever the game's assembly imports the library (once).</summary>
    public static void Install(Assembly game)
    {
        if (s_Installed) return;
        s_Installed = true;
        NativeLibrary.SetDllImportResolver(game, (name, assembly, searchPath) =>
            name == ImportedName ? NativeLibrary.Load(StandInName, typeof(FusionTagLibrary).Assembly, null) : IntPtr.Zero);
    }

    /// <summary>From now on a recognition request completes with this card: its category id (1 for the
    /// first category registered) and the homography from card to camera image (row-major 3x3).</summary>
    public static void SetCard(uint category, double[] homography)
    {
        fusiontag_standin_setCard(category, homography);
    }

    /// <summary>Recognition stays in progress: no card in view.</summary>
    public static void ClearCard()
    {
        fusiontag_standin_clearCard();
    }

    /// <summary>The object of this category is tracked at the homography, in each frame from now on.</summary>
    public static void SetTracked(uint category, double[] homography)
    {
        fusiontag_standin_setTracked(category, homography);
    }

    /// <summary>The tracked object is dropped.</summary>
    public static void ClearTracked()
    {
        fusiontag_standin_clearTracked();
    }

    [DllImport(StandInName)] static extern void fusiontag_standin_setCard(uint category, double[] homography);
    [DllImport(StandInName)] static extern void fusiontag_standin_clearCard();
    [DllImport(StandInName)] static extern void fusiontag_standin_setTracked(uint category, double[] homography);
    [DllImport(StandInName)] static extern void fusiontag_standin_clearTracked();
}
