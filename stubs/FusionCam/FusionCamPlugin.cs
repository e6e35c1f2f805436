// Stand-in for the Android camera plug-in (the Java singleton com.zalvatro.fusioncam.FusionCamAndroid
// that src/FusionCam.cs reaches through the engine's Java bridge). Install sets its answers on the
// engine stand-in's AndroidJavaBridge: one camera, rear-facing unless the starter says otherwise, with
// one 640x480 format at 30 fps. While capturing it holds the frames its starter supplies, oldest first,
// each as an RGBA picture and its NV21 copy in unmanaged memory whose addresses the game reads; a
// discarded frame is freed, and stopping the capture drops them all.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public static class FusionCamPlugin
{
    public const string JavaClass = "com.zalvatro.fusioncam.FusionCamAndroid";
    const string FormatClass = JavaClass + "$VideoFormat";
    public const int Width = 640;
    public const int Height = 480;

    class Frame
    {
        public IntPtr rgba;
        public IntPtr yuv;
    }

    static readonly Queue<Frame> s_Frames = new Queue<Frame>();

    /// <summary>Whether the one camera faces the user (its frames then come mirrored).</summary>
    public static bool FrontFacing;

    public static bool Capturing { get; private set; }

    /// <summary>The frames supplied and not yet discarded.</summary>
    public static int FramesWaiting { get { return s_Frames.Count; } }

    public static void Install()
    {
        Answer("getInstance", args => new AndroidJavaObject(JavaClass));
        Answer("getCameraCount", args => 1);
        Answer("getCameraName", args => "Camera " + args[0]);
        Answer("isCameraFrontFacing", args => FrontFacing);
        Answer("getCameraFocalLength", args => 4f);
        Answer("getRawCameraOrientation", args => 0);
        Answer("getCurrentDisplayOrientation", args => 0);
        Answer("getVideoFormats", args => new[] { new AndroidJavaObject(FormatClass) });
        AndroidJavaBridge.SetAnswer(FormatClass, "width", (format, args) => Width);
        AndroidJavaBridge.SetAnswer(FormatClass, "height", (format, args) => Height);
        AndroidJavaBridge.SetAnswer(FormatClass, "maxFps", (format, args) => 30);
        AndroidJavaBridge.SetAnswer(FormatClass, "horizontalFieldOfView", (format, args) => 60f);
        Answer("selectCamera", args => (int)args[0] == 0);
        Answer("startCapture", args => Capturing = true);
        Answer("stopCapture", args => { Capturing = false; while (s_Frames.Count > 0) Free(s_Frames.Dequeue()); return null; });
        Answer("getAvailableFrameCount", args => Capturing ? s_Frames.Count : 0);
        Answer("getOldestFrameRGBA", args => s_Frames.Count > 0 ? s_Frames.Peek().rgba.ToInt64() : 0L);
        Answer("getOldestFrameYUV", args => s_Frames.Count > 0 ? s_Frames.Peek().yuv.ToInt64() : 0L);
        Answer("discardOldestFrame", args => { if (s_Frames.Count > 0) Free(s_Frames.Dequeue()); return null; });
    }

    static void Answer(string method, Func<object[], object> answer)
    {
        AndroidJavaBridge.SetAnswer(JavaClass, method, (target, args) => answer(args));
    }

    /// <summary>Supplies a frame: 640x480 RGBA bytes, rows from the top.</summary>
    public static void SupplyFrame(byte[] rgba)
    {
        var frame = new Frame { rgba = Marshal.AllocHGlobal(rgba.Length), yuv = Marshal.AllocHGlobal(Width * Height * 3 / 2) };
        Marshal.Copy(rgba, 0, frame.rgba, rgba.Length);
        Marshal.Copy(ToNV21(rgba), 0, frame.yuv, Width * Height * 3 / 2);
        s_Frames.Enqueue(frame);
    }

    /// <summary>The luma plane, then V and U for each 2x2 block, from its top-left pixel.</summary>
    static byte[] ToNV21(byte[] rgba)
    {
        var yuv = new byte[Width * Height * 3 / 2];
        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++)
            {
                int p = (y * Width + x) * 4;
                float r = rgba[p], g = rgba[p + 1], b = rgba[p + 2];
                yuv[y * Width + x] = (byte)Mathf.Clamp(0.299f * r + 0.587f * g + 0.114f * b, 0f, 255f);
                if (x % 2 == 0 && y % 2 == 0)
                {
                    int uv = Width * Height + (y / 2) * Width + x;
                    yuv[uv] = (byte)Mathf.Clamp(0.5f * r - 0.4187f * g - 0.0813f * b + 128f, 0f, 255f);
                    yuv[uv + 1] = (byte)Mathf.Clamp(-0.1687f * r - 0.3313f * g + 0.5f * b + 128f, 0f, 255f);
                }
            }
        }
        return yuv;
    }

    static void Free(Frame frame)
    {
        Marshal.FreeHGlobal(frame.rgba);
        Marshal.FreeHGlobal(frame.yuv);
    }
}
