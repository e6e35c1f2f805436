/*
 * Wraps an Android camera plugin object in a Unity component. activate obtains the Java instance
 * and calls refreshDevices, which lists the cameras and keeps only the native formats that match
 * one of the six presets. Callers then pick a camera with selectDevice and a format with
 * selectVideoFormat, and call startCapture. They poll getAvailableFrameCount, read the oldest
 * frame into textures or byte arrays, and release it with discardOldestFrame before reading the
 * next one. Public methods call underscore methods, which forward to android_ methods that make
 * the JNI calls. Those share two cached frame addresses, which discard and stop both clear.
 */
using Framework;
using System;
using UnityEngine;

using AndroidJavaClass = UnityEngine.AndroidJavaClass;
using AndroidJavaObject = UnityEngine.AndroidJavaObject;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Primary class for the FusionCam Unity plugin integration. Instances should be accessed through
/// the exported FUSIONCAM GameObject and used to select camera and configuration, as well as to
/// start and stop image captures.
/// </summary>
public class FusionCam : MonoBehaviour
{

    /// <summary>
    /// Tolerance in frames per second when matching a native format's maxFps to a preset. With 2, a
    /// 30 fps preset accepts a native maxFps from 28 to 32 inclusive.
    /// </summary>
    private const int FPS_THRESHOLD = 2;
    static readonly Logger logger = Logging.GetLogger(typeof(FusionCam));

    /// <summary>
    /// Label returned by the frame-copy methods. The interface layer returns U8_RGBA from the
    /// four-channel copy and U8_YUV from the YUV copy.
    /// </summary>
    public enum NativePixelFormat { U8_BGRA, U8_RGBA, U8_YUV, U8_LUMINANCE, NONE }
    /// <summary>
    /// Corner where row zero of a frame sits. _getImageOrigin reports TOP_LEFT for every device.
    /// </summary>
    public enum ImageOrigin { BOTTOM_LEFT, TOP_LEFT }

    // Preset Image Formats

    public static readonly PresetCaptureFormat SMALL_30FPS = new PresetCaptureFormat(0, 640, 480, 30);
    public static readonly PresetCaptureFormat SMALL_60FPS = new PresetCaptureFormat(1, 640, 480, 60);
    public static readonly PresetCaptureFormat MEDIUM_30FPS = new PresetCaptureFormat(2, 1280, 720, 30);
    public static readonly PresetCaptureFormat MEDIUM_60FPS = new PresetCaptureFormat(3, 1280, 720, 60);
    public static readonly PresetCaptureFormat LARGE_30FPS = new PresetCaptureFormat(4, 1920, 1080, 30);
    public static readonly PresetCaptureFormat LARGE_60FPS = new PresetCaptureFormat(5, 1920, 1080, 60);

    /// <summary>
    /// The presets are listed in id order, so each preset's id equals its index here.
    /// refreshDevices tests every native format against each entry, and selectVideoFormat matches
    /// on id, so ids must stay unique.
    /// </summary>
    public static readonly PresetCaptureFormat[] CAPTURE_FORMAT_PRESETS = { SMALL_30FPS, SMALL_60FPS,
        MEDIUM_30FPS, MEDIUM_60FPS, LARGE_30FPS, LARGE_60FPS };

    // Capture Parameter Inner Classes

    /// <summary>
    /// Simple POJO class to represent a preset image format.
    /// </summary>
    public class PresetCaptureFormat
    {
        /// <summary>
        /// Compared by selectVideoFormat to find the device format that corresponds to the
        /// requested preset.
        /// </summary>
        public readonly int id;
        public readonly int width;
        public readonly int height;
        public readonly int fps;

        public PresetCaptureFormat(int id, int width, int height, int fps)
        {
            this.id = id;
            this.width = width;
            this.height = height;
            this.fps = fps;
        }
    }

    /// <summary>
    /// A native format of one camera that refreshDevices matched to a preset. It keeps the
    /// horizontal FOV reported by the camera and the format's position in the array returned by the
    /// Java getVideoFormats call.
    /// </summary>
    public class DetectedCaptureFormat
    {
        public readonly PresetCaptureFormat presetEquivalent;
        public readonly float horizontalFieldOfView;
        /// <summary>
        /// Index into that camera's native format list, sent to the Java setVideoFormat call. It is
        /// not a preset id.
        /// </summary>
        public readonly int nativeFormatId;

        public DetectedCaptureFormat(PresetCaptureFormat presetEquivalent, float horizontalFieldOfView,
            int nativeFormatId)
        {
            this.presetEquivalent = presetEquivalent;
            this.horizontalFieldOfView = horizontalFieldOfView;
            this.nativeFormatId = nativeFormatId;
        }
    }

    /// <summary>
    /// Snapshot of one camera, built by refreshDevices. Its id equals the camera's index in the
    /// devices array, which selectDevice relies on.
    /// </summary>
    public class CaptureDevice
    {
        public readonly int id;
        public readonly string name;
        public readonly bool frontFacing;
        public readonly ImageOrigin imageOrigin;
        /// <summary>
        /// Set equal to frontFacing by _isHorizontallyMirrored.
        /// </summary>
        public readonly bool horizontallyMirrored;
        /// <summary>
        /// Camera orientation in degrees as reported by the Java side. getCurrentOrientation
        /// combines it with the display orientation.
        /// </summary>
        public readonly int rawOrientation;
        public readonly float focalLength;
        /// <summary>
        /// Holds only formats that matched a preset, and is empty if none did. It can hold several
        /// entries for the same preset, and selectVideoFormat uses the first of them.
        /// </summary>
        public readonly List<DetectedCaptureFormat> supportedFormats;

        public CaptureDevice(int id, string name, bool frontFacing, ImageOrigin imageOrigin,
                bool horizontallyMirrored, int rawOrientation, float focalLength,
                List<DetectedCaptureFormat> supportedFormats)
        {
            this.id = id;
            this.name = name;
            this.frontFacing = frontFacing;
            this.imageOrigin = imageOrigin;
            this.horizontallyMirrored = horizontallyMirrored;
            this.rawOrientation = rawOrientation;
            this.focalLength = focalLength;
            this.supportedFormats = supportedFormats;
        }
    }

    /// <summary>
    /// A raw format read field by field from the Java objects in android_getNativeVideoFormats,
    /// before it is matched against the presets.
    /// </summary>
    [Serializable()]
    [StructLayout(LayoutKind.Sequential)]
    private struct NativeVideoFormat
    {
        public readonly int width;
        public readonly int height;
        public readonly int maxFps;
        public readonly float horizontalFieldOfView;

        public NativeVideoFormat(int width, int height, int maxFps, float horizontalFieldOfView)
        {
            this.width = width;
            this.height = height;
            this.maxFps = maxFps;
            this.horizontalFieldOfView = horizontalFieldOfView;
        }
    }

    //////////////////////////
    /// END NESTED CLASSES ///
    //////////////////////////

    private CaptureDevice[] devices;
    /// <summary>
    /// Null until selectDevice succeeds, and reset to null when the native selection fails.
    /// selectVideoFormat, getCurrentOrientation and getCameraFocalLength dereference it, so a
    /// device must be selected first.
    /// </summary>
    private CaptureDevice activeDevice;
    private PresetCaptureFormat activePresetFormat;
    /// <summary>
    /// Set by selectVideoFormat. The FOV, sensor-size and frame-reading methods all read its preset
    /// width and height, so a format must be selected before any of them.
    /// </summary>
    private DetectedCaptureFormat activeFormat;
    /// <summary>
    /// True only after startCapture succeeds. Device and format changes and OnDestroy check it and
    /// stop the stream first.
    /// </summary>
    private bool captureActive = false;

    private Texture2D fakeOutput;
    public void provideFakeDebugImage(Texture2D fakeOutput)
    {
    }

    /// <summary>
    /// The Java-side plugin instance. android_create sets it and android_destroy nulls it, so every
    /// android_ call must happen between activate and OnDestroy.
    /// </summary>
    private AndroidJavaObject fusionCamAndroid;
    /// <summary>
    /// Address of the current oldest frame in RGBA form. It is fetched lazily and reused until the
    /// frame is discarded or capture starts or stops, so repeated reads of one frame cost one Java
    /// call.
    /// </summary>
    private IntPtr oldestFrameRGBAPtr = IntPtr.Zero;
    /// <summary>
    /// The same lazy cache for the YUV form of the oldest frame. The texture path and the YUV copy
    /// path share it.
    /// </summary>
    private IntPtr oldestFrameYUVPtr = IntPtr.Zero;

    // ////////////////////////////////////
    // NATIVE-MODULE INTERFACING METHODS //
    // ////////////////////////////////////

    public bool activate()
    {
        // Initialise native module support
        if (_create(true, true))
        {
            // The device list is built only after the native module exists, because every query
            // goes through the Java instance.
            refreshDevices();

            return true;
        }
        return false;
    }

    public TextureFormat getNativeTextureFormat()
    {
        // Returns the fixed value from _getNativeTextureFormat. The two texture-reading methods
        // check it before loading anything.
        return _getNativeTextureFormat();
    }

    public void refreshDevices()
    {
        // The Java side rescans its cameras before the count and per-camera queries below read its
        // refreshed list.
        _refreshCameras();

        logger.Log("FusionCam: Refreshing devices. Display orientation currently: "
                + _getCurrentDisplayOrientation());

        int count = _getCameraCount();
        // The previous array is replaced as a whole. Old CaptureDevice objects are no longer
        // returned by getDevices.
        devices = new CaptureDevice[count];
        for (int i = 0; i < count; i++)
        {
            string name = _getCameraName(i);
            bool frontFacing = _isCameraFrontFacing(i);
            float focalLength = _getCameraFocalLength(i);
            int orientation = _getCameraOrientation(i);

            logger.Log("FusionCam: Camera " + i + ": " + name + ", front facing? " + frontFacing
                    + ", focal length: " + focalLength + ", orientation: " + orientation);

            NativeVideoFormat[] detectedFormats = _getVideoFormats(i);
            List<DetectedCaptureFormat> verified = new List<DetectedCaptureFormat>();
            // Each native format is tested against all six presets. Presets of the same size are
            // 30 fps apart, wider than the ±2 window, so a native format matches at most one.
            // Example: 1280x720 at 59 fps matches MEDIUM_60FPS (58..62) but not MEDIUM_30FPS
            // (28..32).
            for (int f = 0; f < detectedFormats.Length; f++)
            {
                foreach (PresetCaptureFormat preset in CAPTURE_FORMAT_PRESETS)
                {
                    if (detectedFormats[f].width == preset.width && detectedFormats[f].height == preset.height &&
                            detectedFormats[f].maxFps >= (preset.fps - FPS_THRESHOLD) &&
                            detectedFormats[f].maxFps <= (preset.fps + FPS_THRESHOLD))
                    {
                        // f is the index in detectedFormats. It is kept so that setVideoFormat can
                        // name the native format to the Java side.
                        verified.Add(new DetectedCaptureFormat(preset,
                                detectedFormats[f].horizontalFieldOfView, f));
                        logger.Log("FusionCam: Supported video format: " + preset.width + "x" + preset.height
                                + " HFOV: " + detectedFormats[f].horizontalFieldOfView + " FPS: " + preset.fps);
                    }
                }
            }

            // Origin and mirroring are not queried per camera. The interface layer supplies
            // TOP_LEFT and marks front-facing cameras as mirrored.
            devices[i] = new CaptureDevice(i, name, frontFacing,
                    _getImageOrigin(), _isHorizontallyMirrored(frontFacing),
                    orientation, focalLength, verified);
        }
    }

    public CaptureDevice[] getDevices()
    {
        return devices;
    }

    public bool selectDevice(int deviceId)
    {
        // An active stream is stopped first, so startCapture must be called again afterwards.
        if (captureActive)
            stopCapture();

        if (_selectCamera(deviceId))
        {
            // Indexes devices by the id, which works because refreshDevices sets id to the array
            // index. devices must already have been filled by activate or refreshDevices.
            activeDevice = devices[deviceId];
            return true;
        }
        else
        {
            // Cleared on failure so that later calls do not act on a camera the Java side did not
            // select.
            activeDevice = null;
            return false;
        }
    }

    public CaptureDevice getActiveDevice()
    {
        return activeDevice;
    }

    public int getCurrentOrientation()
    {
        // Relative rotation in degrees. For inputs in 0..359, adding 360 keeps the C# remainder
        // non-negative when the display angle exceeds the camera angle. Example: raw 90 and
        // display 270 give (90 - 270 + 360) % 360 = 180.
        return (activeDevice.rawOrientation - _getCurrentDisplayOrientation() + 360) % 360;
    }

    public void selectVideoFormat(PresetCaptureFormat format)
    {
        if (captureActive)
            stopCapture();

        DetectedCaptureFormat nativeFormat = null;
        // Linear search by preset id over the formats matched for the selected device. It requires
        // that a device has been selected.
        foreach (DetectedCaptureFormat capFormat in activeDevice.supportedFormats)
        {
            if (capFormat.presetEquivalent.id == format.id)
            {
                nativeFormat = capFormat;
                break;
            }
        }

        if (nativeFormat == null)
            throw new InvalidOperationException("Active device does not supported chosen format");

        activePresetFormat = format;
        activeFormat = nativeFormat;
        // Hands the detected format to the native layer, which sends only its nativeFormatId to
        // Java.
        _setVideoFormat(activeFormat);
    }

    public DetectedCaptureFormat getActiveFormat()
    {
        return activeFormat;
    }

    public PresetCaptureFormat getActivePresetFormat()
    {
        return activePresetFormat;
    }

    /// <summary>
    /// This can be called when the vision module is active and capturing frames, and the captures will
    /// immediately use the newly set shutter speed.
    /// </summary>
    /// <param name="shutterSpeed">Shutter speed value in seconds (max is 1/shutterSpeed on most devices)</param>
    public void setShutterSpeed(float shutterSpeed)
    {
        _setShutterSpeed(shutterSpeed);
    }

    /// <summary>
    /// This can be called when the vision module is active and capturing frames, and the captures will
    /// immediately use the newly set ISO value.
    /// </summary>
    /// <param name="iso">The new ISO value</param>
    public void setIso(float iso)
    {
        _setIso(iso);
    }

    public float getCameraHorizontalFOV()
    {
        // The camera-reported value stored during refreshDevices. It requires a format to have
        // been selected.
        return activeFormat.horizontalFieldOfView;
    }

    public float getCameraVerticalFOV()
    {
        // vFOV = 2 * atan(tan(hFOV/2) / aspect)

        float aspect = ((float)activeFormat.presetEquivalent.width) / activeFormat.presetEquivalent.height;

        // The angle is converted to radians and the tangent of the half angle is divided by the
        // aspect ratio. Example: hFOV 60° at 1280x720 gives aspect 1.778 and tan(30°) = 0.577. The
        // quotient is 0.325, atan gives 18.0°, and doubling gives 36.0°.
        return Mathf.Atan(Mathf.Tan(activeFormat.horizontalFieldOfView * Mathf.Deg2Rad / 2f) / aspect) * 2f * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Returns the focal length of the camera (devices commonly support less, only one listed)
    /// </summary>
    /// <returns>The focal length of the current camera</returns>
    public float getCameraFocalLength()
    {
        return activeDevice.focalLength;
    }

    /// <summary>
    /// Returns the camera's sensor width in mm, calculated based on the device's focal length
    /// and reported horizontal FOV.
    /// </summary>
    /// <returns>The camera sensor's width in mm.</returns>
    public float getCameraSensorWidth()
    {
        float horizontalFOV = getCameraHorizontalFOV();
        // Pinhole relation: width = 2 * f * tan(hFOV / 2), with the angle converted to radians.
        // The unit follows the focal length. Example: hFOV 60° and f = 4 give 2 * 0.577 * 4 ≈
        // 4.62.
        return (float)(2 * (Math.Tan(Math.PI * (horizontalFOV / 2.0f) / 180.0) * getCameraFocalLength()));
    }

    /// <summary>
    /// Returns the camera sensor's height in mm, calculated based on the device's focal length
    /// and reported horizontal FOV.
    /// </summary>
    /// <returns>The camera sensor's height in mm.</returns>
    public float getCameraSensorHeight()
    {
        float verticalFOV = getCameraVerticalFOV();
        // Same relation using the derived vertical FOV, so the result keeps the preset's aspect
        // ratio. Example: vFOV 36° and f = 4 give 2 * tan(18°) * 4 ≈ 2.60, and 2.60 / 4.62 = 720 /
        // 1280.
        return (float)(2 * (Math.Tan(Math.PI * (verticalFOV / 2.0f) / 180.0) * getCameraFocalLength()));
    }

    public bool startCapture()
    {
        // captureActive changes only on success, so a failed start leaves the previous state in
        // place.
        if (_startCapture())
        {
            captureActive = true;
            return true;
        }
        else
            return false;
    }

    public int getAvailableFrameCount()
    {
        // The number of frames queued on the Java side. The read methods below all target the
        // oldest queued frame.
        return _getAvailableFrameCount();
    }

    public void getOldestFrameUnityTexture4Channel(Texture2D fourChannel)
    {
        // Both the platform's native format and the destination texture must be four-channel
        // before a frame is loaded.
        if (getNativeTextureFormat() != TextureFormat.BGRA32 && getNativeTextureFormat() != TextureFormat.RGBA32)
            throw new System.InvalidOperationException("FusionCam: Current platform does not support RGBA/BGRA textures");
        if (fourChannel.format != TextureFormat.BGRA32 && fourChannel.format != TextureFormat.RGBA32)
            throw new System.InvalidOperationException("FusionCam: Provided texture is not of RGBA/BGRA format");

        // The frame size comes from the active preset, not from the texture. The preset width and
        // height tell the native layer how many bytes to load.
        _getOldestFrameUnityTexture(activeFormat.presetEquivalent.width, activeFormat.presetEquivalent.height, fourChannel, null);
    }

    public void getOldestFrameUnityTextureYUV(Texture2D yChannel, Texture2D uvChannels)
    {
        if (getNativeTextureFormat() != TextureFormat.YUY2)
            throw new System.InvalidOperationException("FusionCam: Current platform does not support YUV textures");
        // Luma goes into Alpha8, one byte per pixel, and the interleaved chroma goes into
        // RGBA4444, two bytes per texel. For a 640x480 frame, a 320x240 chroma texture holds
        // 76,800 * 2 = 153,600 bytes, which is the chroma length loaded.
        if (yChannel.format != TextureFormat.Alpha8 || uvChannels.format != TextureFormat.RGBA4444)
            throw new System.InvalidOperationException("FusionCam: Provided textures are not of Alpha8 or RGBA4444 formats");

        _getOldestFrameUnityTexture(activeFormat.presetEquivalent.width, activeFormat.presetEquivalent.height, yChannel, uvChannels);
    }

    public NativePixelFormat getOldestFrame4ChannelCopy(byte[] fourChannel)
    {
        // The array must be exactly width * height * 4 bytes. For the MEDIUM presets that is 1280
        // * 720 * 4 = 3,686,400.
        if (fourChannel.Length != (activeFormat.presetEquivalent.width * activeFormat.presetEquivalent.height * 4))
            throw new ArgumentException("FusionCam: Provided array not correct size to contain captured frame");

        // Returns the fixed layout label from the interface layer so that callers know how to read
        // the bytes.
        return _getOldestFrame4ChannelCopy(activeFormat.presetEquivalent.width, activeFormat.presetEquivalent.height, fourChannel);
    }

    public NativePixelFormat getOldestFrameYUVCopy(byte[] yuv)
    {
        // The array must equal the NV21 size from YUVUtils, for example 460,800 bytes for 640x480.
        if (yuv.Length != YUVUtils.getNV21ByteSize(activeFormat.presetEquivalent.width, activeFormat.presetEquivalent.height))
            throw new ArgumentException("FusionCam: Provided array not correct size to contain captured frame");

        return _getOldestFrameYUVCopy(activeFormat.presetEquivalent.width, activeFormat.presetEquivalent.height, yuv);
    }

    public void discardOldestFrame()
    {
        // The native layer also clears both cached addresses, so the next read fetches the new
        // oldest frame.
        _discardOldestFrame();
    }

    /// <summary>
    /// Stop the camera stream capturing (important to call before destroying or disabling FusionCam!)
    /// </summary>
    public void stopCapture()
    {
        // _stopCapture clears the cached frame addresses before telling Java to stop.
        _stopCapture();
        captureActive = false;
    }

    // Sets up debugging
    public void Awake()
    {
        if (UnityEngine.Debug.isDebugBuild)
            logger.filterLogType = LogType.Log;
    }

    // Perform cleanup
    public void OnDestroy()
    {
        // The stream is stopped only if it is running, and then the Java instance is destroyed. No
        // other FusionCam method may be called afterwards, because the Java reference is nulled.
        if (captureActive)
            _stopCapture();
        _destroy();
    }


    // //////////////////
    // INTERFACE-LAYER //
    // //////////////////

    bool _create(bool printProfiling, bool printStatistics)
    {
        // Each underscore method either forwards to an android_ method or returns a fixed value.
        return android_create(printProfiling, printStatistics);
    }

    void _destroy()
    {
        android_destroy();
    }

    void _refreshCameras()
    {
        android_refreshCameras();
    }

    int _getCameraCount()
    {
        return android_getCameraCount();
    }

    string _getCameraName(int cameraId)
    {
        return android_getCameraName(cameraId);
    }

    bool _isCameraFrontFacing(int cameraId)
    {
        return android_isCameraFrontFacing(cameraId);
    }

    float _getCameraFocalLength(int cameraId)
    {
        return android_getCameraFocalLength(cameraId);
    }

    int _getCameraOrientation(int cameraId)
    {
        return android_getRawCameraOrientation(cameraId);
    }

    int _getCurrentDisplayOrientation()
    {
        return android_getCurrentDisplayOrientation();
    }

    NativeVideoFormat[] _getVideoFormats(int cameraId)
    {
        return android_getNativeVideoFormats(cameraId);
    }

    bool _selectCamera(int cameraId)
    {
        return android_selectCamera(cameraId);
    }

    void _setVideoFormat(DetectedCaptureFormat nativeFormat)
    {
        android_setVideoFormat(nativeFormat);
    }

    void _setShutterSpeed(float shutterSpeed)
    {
        android_setShutterSpeed(shutterSpeed);
    }

    void _setIso(float iso)
    {
        android_setIso(iso);
    }

    bool _startCapture()
    {
        return android_startCapture();
    }

    int _getAvailableFrameCount()
    {
        return android_getAvailableFrameCount();
    }

    void _discardOldestFrame()
    {
        android_discardOldestFrame();
    }

    void _getOldestFrameUnityTexture(int expectedWidth, int expectedHeight, Texture2D mainTexture, Texture2D secondTexture)
    {
        android_getOldestFrameUnityTexture(expectedWidth, expectedHeight, mainTexture, secondTexture);
    }

    NativePixelFormat _getOldestFrame4ChannelCopy(int expectedWidth, int expectedHeight, byte[] fourChannel)
    {
        android_getOldestFrameRGBACopy(expectedWidth, expectedHeight, fourChannel);
        // The label is fixed here rather than read from Java. The bytes copied are the RGBA form
        // requested from the plugin.
        return NativePixelFormat.U8_RGBA;
    }

    NativePixelFormat _getOldestFrameYUVCopy(int expectedWidth, int expectedHeight, byte[] yuv)
    {
        android_getOldestFrameYUVCopy(expectedWidth, expectedHeight, yuv);
        return NativePixelFormat.U8_YUV;
    }

    void _stopCapture()
    {
        android_stopCapture();
    }

    ImageOrigin _getImageOrigin()
    {
        return ImageOrigin.TOP_LEFT;
    }

    bool _isHorizontallyMirrored(bool cameraIsFrontFacing)
    {
        // Front-facing cameras are reported as mirrored, and back-facing cameras as not.
        return cameraIsFrontFacing;
    }

    TextureFormat _getNativeTextureFormat()
    {
        // Fixed to YUY2, so only getOldestFrameUnityTextureYUV passes its platform check.
        return TextureFormat.YUY2;
    }

    // ///////////////////
    // NATIVE-LAYER     //
    // ///////////////////

    bool android_create(bool printProfiling, bool printStatistics)
    {
        // Attaches the calling thread to the Java VM before the static call, then keeps the
        // instance returned by getInstance.
        AndroidJNI.AttachCurrentThread();
        fusionCamAndroid = new AndroidJavaClass("com.zalvatro.fusioncam.FusionCamAndroid").CallStatic<
                AndroidJavaObject>("getInstance");
        return true;        // Create should return true for a success!
    }

    void android_destroy()
    {
        // Java's destroy runs first, and then the reference is dropped. Any later android_ call
        // hits a null reference.
        fusionCamAndroid.Call("destroy");

        fusionCamAndroid = null;
    }

    void android_refreshCameras()
    {
        fusionCamAndroid.Call("refreshCameras");
    }

    int android_getCameraCount()
    {
        return fusionCamAndroid.Call<int>("getCameraCount");
    }

    string android_getCameraName(int cameraId)
    {
        return fusionCamAndroid.Call<string>("getCameraName", cameraId);
    }

    bool android_isCameraFrontFacing(int cameraId)
    {
        return fusionCamAndroid.Call<bool>("isCameraFrontFacing", cameraId);
    }

    float android_getCameraFocalLength(int cameraId)
    {
        return fusionCamAndroid.Call<float>("getCameraFocalLength", cameraId);
    }

    int android_getRawCameraOrientation(int cameraId)
    {
        return fusionCamAndroid.Call<int>("getRawCameraOrientation", cameraId);
    }

    int android_getCurrentDisplayOrientation()
    {
        return fusionCamAndroid.Call<int>("getCurrentDisplayOrientation");
    }

    NativeVideoFormat[] android_getNativeVideoFormats(int cameraId)
    {
        // Each returned Java object exposes width, height, maxFps and horizontalFieldOfView
        // fields, which are read with Get.
        AndroidJavaObject[] resolutionsRetrieved = fusionCamAndroid.Call<AndroidJavaObject[]>(
                "getVideoFormats", cameraId);
        NativeVideoFormat[] results;
        // A null array from Java becomes an empty array, so that camera ends up with no supported
        // formats.
        if (resolutionsRetrieved != null)
        {
            results = new NativeVideoFormat[resolutionsRetrieved.Length];
            for (int i = 0; i < results.Length; i++)
                results[i] = new NativeVideoFormat(resolutionsRetrieved[i].Get<int>("width"),
                        resolutionsRetrieved[i].Get<int>("height"),
                        resolutionsRetrieved[i].Get<int>("maxFps"),
                        resolutionsRetrieved[i].Get<float>("horizontalFieldOfView"));
        }
        else
            results = new NativeVideoFormat[0];
        return results;
    }

    bool android_selectCamera(int cameraId)
    {
        return fusionCamAndroid.Call<bool>("selectCamera", cameraId);
    }

    void android_setVideoFormat(DetectedCaptureFormat nativeFormat)
    {
        // Only the native index goes to Java. The preset size stays on this side and is passed
        // with each frame read.
        fusionCamAndroid.Call("setVideoFormat", nativeFormat.nativeFormatId);
        int maskSizeBytes = nativeFormat.presetEquivalent.width * nativeFormat.presetEquivalent.height * 4;
    }

    void android_setShutterSpeed(float shutterSpeed)
    {
    }

    void android_setIso(float iso)
    {
    }

    bool android_startCapture()
    {
        // Only the RGBA cache is cleared here. The YUV cache is cleared by stop and discard.
        oldestFrameRGBAPtr = IntPtr.Zero;
        return fusionCamAndroid.Call<bool>("startCapture");
    }

    int android_getAvailableFrameCount()
    {
        return fusionCamAndroid.Call<int>("getAvailableFrameCount");
    }

    void android_discardOldestFrame()
    {
        // Both caches are cleared before Java frees the frame. Otherwise the next read would reuse
        // the released frame's address.
        oldestFrameRGBAPtr = IntPtr.Zero;
        oldestFrameYUVPtr = IntPtr.Zero;
        fusionCamAndroid.Call("discardOldestFrame");
    }

    void android_getOldestFrameUnityTexture(int expectedWidth, int expectedHeight, Texture2D yChannel, Texture2D uvChannels)
    {
        if (oldestFrameYUVPtr == IntPtr.Zero)
        {
            // Java returns the frame's native address as a long. It is fetched once per frame and
            // cached.
            long yuvPtrL = fusionCamAndroid.Call<long>("getOldestFrameYUV", expectedWidth, expectedHeight);
            oldestFrameYUVPtr = new IntPtr(yuvPtrL);
        }

        // The luma plane is the first width*height bytes, one byte per pixel.
        yChannel.LoadRawTextureData(oldestFrameYUVPtr, expectedWidth*expectedHeight);
        yChannel.Apply();
        // Chroma starts right after the luma plane. Its length, width*height*2/4, is half the luma
        // size: for 640x480, 153,600 bytes follow 307,200.
        IntPtr uvPtr = new IntPtr(oldestFrameYUVPtr.ToInt64() + expectedWidth * expectedHeight);
        uvChannels.LoadRawTextureData(uvPtr, expectedWidth * expectedHeight * 2/4);
        uvChannels.Apply();
    }

    void android_getOldestFrameRGBACopy(int expectedWidth, int expectedHeight, byte[] rgba)
    {
        if (oldestFrameRGBAPtr == IntPtr.Zero)
        {
            // Fetched once per frame. Later copies of the same frame reuse this address.
            long rgbaPtrL = fusionCamAndroid.Call<long>("getOldestFrameRGBA", expectedWidth, expectedHeight);
            oldestFrameRGBAPtr = new IntPtr(rgbaPtrL);
        }
        // Copies width*height*4 bytes, the same length getOldestFrame4ChannelCopy checked the
        // array against.
        System.Runtime.InteropServices.Marshal.Copy(oldestFrameRGBAPtr, rgba, 0, expectedWidth * expectedHeight * 4);
    }

    void android_getOldestFrameYUVCopy(int expectedWidth, int expectedHeight, byte[] yuv)
    {
        if (oldestFrameYUVPtr == IntPtr.Zero)
        {
            long yuvPtrL = fusionCamAndroid.Call<long>("getOldestFrameYUV", expectedWidth, expectedHeight);
            oldestFrameYUVPtr = new IntPtr(yuvPtrL);
        }
        // Copies the full NV21 size, the same value getOldestFrameYUVCopy checked the array
        // against.
        System.Runtime.InteropServices.Marshal.Copy(oldestFrameYUVPtr, yuv, 0, YUVUtils.getNV21ByteSize(expectedWidth, expectedHeight));
    }

    void android_stopCapture()
    {
        oldestFrameRGBAPtr = IntPtr.Zero;
        oldestFrameYUVPtr = IntPtr.Zero;
        // The caches are cleared before the Java stop, so no address from the stopped stream
        // carries into the next capture.
        fusionCamAndroid.Call("stopCapture");
    }
}
