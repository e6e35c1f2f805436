/*
 * Renders a 128 x 128 fog mask for the UI soft mask. Each frame the pixel buffer is reset to 255,
 * then a circular brush is multiplied in at every revealed cell of a 16 x 16 map and at the mouse,
 * and the result is uploaded. The cell under the mouse is marked revealed, so cleared areas stay
 * cleared after the pointer moves away.
 */
using UnityEngine;
using UnityEngine.UI;

public class FogOfWar : MonoBehaviour
{
    
    Texture2D _texture;
    private const int _textureSize = 128;
    private const int _radius = 7;
    /// <summary>
    /// The brush side is 14 pixels, twice the radius.
    /// </summary>
    private const int brushsize = _radius<<1;
    byte[] m_FoWMap;

    [Range(0.0f,20.0f)]
    public float _aliasAmount = 4.0f;
    private byte[] _pixels;
    /// <summary>
    /// Multiplier for each brush pixel: 1 leaves the fog unchanged and 0 clears it fully.
    /// </summary>
    private float[] _circlebrush;
    // Use this for initialization
    void Start()
    {

        _texture = new Texture2D(_textureSize, _textureSize, TextureFormat.Alpha8, false);
        _texture.wrapMode = TextureWrapMode.Clamp;
        _pixels = new byte[_textureSize * _textureSize];
        _circlebrush = new float[brushsize * brushsize];
        for (int i = 0; i < _circlebrush.Length; i++)
        {
            _circlebrush[i] = 1.0f;
        }
        _RenderAliasedCircle(_circlebrush, brushsize, _radius, _aliasAmount);

        m_FoWMap = new byte[16 * 16];
        DrawCircles();

        UISoftMaskSprite softmask = GetComponent<UISoftMaskSprite>();

        softmask.SetAlphaMask(_texture);
    }

    /// <summary>
    /// fow map is 16x16
    /// pixel map is 128x128
    /// so each map cell covers 8x8 pixels
    /// </summary>
    public void DrawFoWMapQuick()
    {
        for (int y = 0; y < 16; y++)
        {
            for (int x = 0; x < 16; x++)
            {
                // The cell index is x + y * 16; each set cell draws the brush at its corner pixel,
                // x * 8 and y * 8.
                if (m_FoWMap[x + (y << 4)] !=0)
                {
                    int cx = x*8;
                    int cy = y*8;

                    DrawBrush(cx, cy);
                }
            }
        }
    }

    public void DrawCircles()
    {
        ClearTexture();
        DrawFoWMapQuick();



        //draw circle centered
        //relative to whatever
        RectTransform rt = GetComponent<RectTransform>();
        UISoftMaskSprite image = GetComponent<UISoftMaskSprite>();
        Rect rect= UIHelpers.CalcScreenRect(rt, image.canvas);
        Vector2 pos = Input.mousePosition;
        if (rect.Contains(pos))
        {
            float cx = pos.x - rect.x;
            float cy = pos.y - rect.y;

            // Flips cy so it counts down from the top of the rect; DrawBrush flips it back when it
            // writes.
            cy = rect.height - cy;
            cx = UIHelpers.Remap(cx, 0, rect.width, 0, _textureSize);
            cy = UIHelpers.Remap(cy, 0, rect.height, 0, _textureSize);

            DrawBrush((int)cx, (int)cy);

            // Each map cell spans 8 pixels, so pixel 50 falls in cell 6.
            int map_x = (int)UIHelpers.Remap(cx, 0, _textureSize, 0, 16);
            int map_y = (int)UIHelpers.Remap(cy, 0, _textureSize, 0, 16);

            if (map_x >= 0 && map_x < 16 &&
                map_y >=0 && map_y <16)
                m_FoWMap[map_x + (map_y << 4)] = 1;
        }

        // _pixels holds one byte per Alpha8 texel, 16384 bytes, which matches the raw data size.
        _texture.LoadRawTextureData(_pixels);
        _texture.Apply(false);
    }

    void Update()
    {
        DrawCircles();
    }

    private void ClearTexture()
    {
        ClearTexture2();
    }
    private void ClearTexture2()
    {
        for (int i = 0, imax = _pixels.Length; i < imax; ++i)
        {
            _pixels[i] = 255;
        }

    }

    private void DrawBrush(int originX, int originY)
    {
        // The origin shifts by the radius so the brush is centred, and Y is flipped to texture
        // rows.
        originX -= _radius;
        originY -= _radius;
        originY = _textureSize - originY;
        int index = 0;
        //for each pixel
        //if there's brush data
        //scale by brush
        for(int y = 0; y < brushsize; y++)
        {
            int texy = originY - y;
            for(int x = 0; x < brushsize; x++)
            {
                float brush = _circlebrush[index];
                //ignore empty
                if(brush< 1.0f)
                {
                    int texx = originX + x;
                    //ensure within bounds
                    if (texx >= 0 && texx < _textureSize &&
                        texy >= 0 && texy < _textureSize)
                    {
                        int texindex = texy* _textureSize+ texx;
                        float fpixel = _pixels[texindex];
                        fpixel *= brush ;
                        // Because pixels are multiplied, overlapping brushes darken further, and a
                        // pixel can only drop until the next clear.
                        _pixels[texindex] = (byte)(fpixel);
                    }
                }
                index++;
            }
        }
    }

    private static void _RenderAliasedCircle(float[] texturebuf, int texturesize, int radius, float aliasAmount)
    {

        int rsq = radius * radius;
        // 4 * r * r equals dim * dim, so every brush pixel is visited once, with xoff and yoff
        // each ranging from -7 to 6.
        int totalsize = rsq << 2;
        int dim = radius << 1;
        //for each pixel
        //calc xoffset, yoffset to middle
        //calc distance to origin of circle
        // if less than radius, fade
        for(int i = 0; i < totalsize; i++)
        {
            int xoff = (i % dim ) -radius;
            int yoff = (i / dim ) -radius;
            float xdist = (xoff* xoff) + (yoff * yoff);
            float dist = xdist;

            if (dist <= rsq)
            {
                int origin_x = radius + xoff;
                int origin_y = radius + yoff;
                if (origin_x < 0 || origin_x >= texturesize)
                    continue;
                if (origin_y < 0 || origin_y >= texturesize)
                    continue;

                //usual aliasing stuf


                dist = Mathf.Sqrt(dist) / radius;
                // The fade is 1 - clamp01((1 - d/r) * aliasAmount); with aliasAmount 4, the centre
                // gives 0, d/r = 0.9 gives 0.6 and the rim gives 1, so only the outer quarter
                // fades.
                dist = 1.0f - dist;
                dist *= (aliasAmount);

                dist = Mathf.Clamp01(dist);
                //for multiplying 1 means no dim
                dist = 1.0f -dist;
                int texindex = origin_y * texturesize + origin_x;
                texturebuf[texindex] = dist;
            }
        }

    }
     
}
