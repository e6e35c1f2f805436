// Stand-in for the Unity engine: Gradient with its GradientColorKey and GradientAlphaKey.
using System.Linq;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        // Reads and writes copies, kept in time order.
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : value.OrderBy(k => k.time).ToArray();
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = value == null ? new GradientAlphaKey[0] : value.OrderBy(k => k.time).ToArray();
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Linear blend between neighbouring keys, holding the end keys beyond them.
        public Color Evaluate(float time)
        {
            // Unity also offers a fixed (stepped) blend mode, which this stub lacks.
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            var ck = m_ColorKeys;
            if (ck.Length > 0)
            {
                int i = 0;
                while (i < ck.Length && ck[i].time <= time) i++;
                if (i == 0) c = ck[0].color;
                else if (i == ck.Length) c = ck[ck.Length - 1].color;
                else
                {
                    float span = ck[i].time - ck[i - 1].time;
                    c = Color.Lerp(ck[i - 1].color, ck[i].color, span > 0f ? (time - ck[i - 1].time) / span : 0f);
                }
            }
            float alpha = 1f;
            var ak = m_AlphaKeys;
            if (ak.Length > 0)
            {
                int i = 0;
                while (i < ak.Length && ak[i].time <= time) i++;
                if (i == 0) alpha = ak[0].alpha;
                else if (i == ak.Length) alpha = ak[ak.Length - 1].alpha;
                else
                {
                    float span = ak[i].time - ak[i - 1].time;
                    alpha = Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, span > 0f ? (time - ak[i - 1].time) / span : 0f);
                }
            }
            c.a = alpha;
            return c;
        }
    }
}
