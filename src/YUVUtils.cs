/// <summary>
/// Computes NV21 frame size: width*height luma bytes plus width*height/2 chroma bytes, for example
/// 460,800 for 640x480.
/// </summary>
public class YUVUtils
{
    public static int getNV21ByteSize(int width, int height)
    {
        return width * height + width*height*2/4;
    }
}
