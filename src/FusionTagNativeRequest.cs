/*
 * Holds a copy of one camera frame from FusionCam along with its request id, time, size, origin
 * and mirroring. update stores the metadata, sizes the buffer for either NV21 or four-channel
 * data, copies the oldest frame into it and records the pixel format the copy reports. getRGBA
 * then samples one pixel at an OpenCV-style coordinate. It uses getPixelOffset to handle mirroring
 * and image origin, then converts BGRA, RGBA or YUV data to Color32.
 */
using System;
using UnityEngine;

public class FusionTagNativeRequest
{
    public uint requestId { get; private set; }
    public ulong requestTime { get; private set; }

    public byte[] image { get; private set; }
    public uint imageWidth { get; private set; }
    public uint imageHeight { get; private set; }
    public FusionCam.NativePixelFormat imageFormat { get; private set; }
    public FusionCam.ImageOrigin imageOrigin { get; private set; }
    public bool imageHorizontallyMirrored { get; private set; }

    public void update(FusionCam fusionCam, uint requestId, ulong requestTime, uint imageWidth, uint imageHeight, FusionCam.ImageOrigin imageOrigin, bool imageHorizontallyMirrored)
    {
        this.requestId = requestId;
        this.requestTime = requestTime;
        this.imageWidth = imageWidth;
        this.imageHeight = imageHeight;
        this.imageOrigin = imageOrigin;
        this.imageHorizontallyMirrored = imageHorizontallyMirrored;

        int imageSizeBytes;
        if (fusionCam.getNativeTextureFormat() == TextureFormat.NV21)
        {
            imageSizeBytes = YUVUtils.getNV21ByteSize((int) imageWidth, (int) imageHeight);
        }
        else
        {
            // Four bytes per pixel; for example, 640×480 gives 1,228,800 bytes. The product is
            // computed in uint before the cast.
            imageSizeBytes = (int)(imageWidth * imageHeight) * 4;
        }
        // The buffer is reused when the size stays the same and reallocated only when it changes.
        if (this.image == null || this.image.Length != imageSizeBytes)
        {
            this.image = new byte[imageSizeBytes];
        }
        if (fusionCam.getNativeTextureFormat() == TextureFormat.NV21)
        {
            // imageFormat comes from what the copy call returns, not from the texture format
            // checked above.
            imageFormat = fusionCam.getOldestFrameYUVCopy(this.image);
        }
        else
        {                                
            imageFormat = fusionCam.getOldestFrame4ChannelCopy(this.image);
        }
    }

    public Color32 getRGBA(Vector2 openCVCoordinate)
    {
        int pixelOffset;
        if (getPixelOffset(openCVCoordinate, 1, out pixelOffset))
        {
            // Alpha is always set to 255; only the order of the colour bytes differs between the
            // two four-channel formats.
            if (imageFormat == FusionCam.NativePixelFormat.U8_BGRA)
            {
                var b = this.image[pixelOffset*4];
                var g = this.image[pixelOffset*4+1];
                var r = this.image[pixelOffset*4+2];
                return new Color32(r, g, b, 255);
            }
            else if (imageFormat == FusionCam.NativePixelFormat.U8_RGBA)
            {
                var r = this.image[pixelOffset*4];
                var g = this.image[pixelOffset*4+1];
                var b = this.image[pixelOffset*4+2];
                return new Color32(r, g, b, 255);
            }
            else if (imageFormat == FusionCam.NativePixelFormat.U8_YUV)
            {
                // The Y plane comes first at full resolution and takes imageWidth*imageHeight
                // bytes.
                var y = this.image[pixelOffset];
                var yBytes = imageWidth * imageHeight;
                int uvOffset;
                // Divisor 2 maps the pixel to the half-resolution chroma grid, where each pair of
                // bytes is V then U. For example, at width 640 and pixel (10,7): uvOffset = 3*320
                // + 5 = 965, so V is at yBytes+1930 and U at yBytes+1931.
                if (getPixelOffset(openCVCoordinate, 2, out uvOffset))
                {
                    var v = this.image[yBytes + uvOffset * 2] - 128;
                    var u = this.image[yBytes + uvOffset * 2 + 1] - 128;
                    // Results outside 0..255 are clamped to that range before the byte casts.
                    return new Color32((byte)Math.Max(0, Math.Min(255, y + 1.370705 * v)), (byte)Math.Max(0, Math.Min(255, y - 0.337633 * u - 0.698001 * v)), (byte)Math.Max(0, Math.Min(255, y + 1.732446 * u)), 255);
                }
            }
        }
        // Out-of-range coordinates or an unknown format give the default Color32, all zeros.
        return new Color32();
    }

    /// <summary>
    /// Turns a coordinate into a linear pixel index, or returns false when it falls outside the
    /// image. Coordinates are rounded first.
    /// </summary>
    private bool getPixelOffset(Vector2 openCVCoordinate, int divisor, out int offset)
    {
        int x;
        if (!imageHorizontallyMirrored)
        {
            x = (int)Math.Round(openCVCoordinate.x);
        }
        else
        {
            // When the image is mirrored, x is flipped; for example, width 640 and x 0.4 rounds to
            // 0 and becomes 639.
            x = (int)(imageWidth - Math.Round(openCVCoordinate.x) - 1);
        }

        if ((x < 0) || (x >= imageWidth))
        {
            offset = -1;
            return false;
        }

        int y;
        if (imageOrigin == FusionCam.ImageOrigin.TOP_LEFT)
        {
            y = (int) Math.Round(openCVCoordinate.y);
        }
        else
        {
            // With a bottom-left origin the row is flipped, so OpenCV row 0 maps to the last image
            // row.
            y = (int) (imageHeight - Math.Round(openCVCoordinate.y) - 1);
        }

        if ((y < 0) || (y >= imageHeight))
        {
            offset = -1;
            return false;
        }

        // Divisor 1 gives a plain index: width 640, x 10, y 7 gives 7*640 + 10 = 4490. Divisor 2
        // indexes a half-size grid.
        offset = (y / divisor) * ((int)imageWidth / divisor) + (x / divisor);
        return true;
    }
}
