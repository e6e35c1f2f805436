/*
 * Provides repeatable pseudo-random numbers from its own small generator, with one independent
 * state per Section so separate uses can be seeded and replayed apart. The static constructor
 * builds one RandomEntry for each Section value below NUM_INDICIES. Every helper forwards to the
 * entry at that index, and the overloads without a section use index 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public static class RandomNumber
{
    public static List<RandomEntry> m_RandomEntries;

    /// <summary>
    /// NUM_INDICIES is the count of real sections and sets how many entries are created.
    /// </summary>
    public enum Section
    {
        Generic = 0,
       NUM_INDICIES
    }

    static RandomNumber()
    {
        m_RandomEntries = new List<RandomEntry>();
        for (int i = 0; i < (int)Section.NUM_INDICIES; i++)
        {
            RandomEntry re = new RandomEntry();
            m_RandomEntries.Add(re);
        }
    }

    public static int Range(int MinValue, int MaxValue, Section _Section)
    {
        return m_RandomEntries[(int)_Section].Range(MinValue, MaxValue);
    }
    public static float Range(float MinValue, float MaxValue, Section _Section)
    {
        return m_RandomEntries[(int)_Section].Range(MinValue, MaxValue);
    } 
    public static int Range(int MinValue, int MaxValue)
    {
        return m_RandomEntries[(int)0].Range(MinValue, MaxValue);
    }
    public static float Range(float MinValue, float MaxValue)
    {
        return m_RandomEntries[(int)0].Range(MinValue, MaxValue);
    }

    public static int IntValue(Section _Section = Section.Generic)
    {
        return m_RandomEntries[(int)_Section].IntValue();
    }
    public static float FloatValue(Section _Section = Section.Generic)
    {
        return m_RandomEntries[(int)_Section].FloatValue();
    }

    public static Vector3 InsideUnitSphere(Section _Section = Section.Generic)
    {
        // Pitch and yaw are each drawn from -180 to 180 and rotate the forward axis. The result
        // therefore has length 1, and each call uses two draws from the section.
        Quaternion r = Quaternion.Euler(RandomNumber.Range(-180.0f, 180.0f, _Section), RandomNumber.Range(-180.0f, 180.0f, _Section), 0);
        return (r * Vector3.forward);
    }

    /// <summary>
    /// Returns the current state, which advances on every draw, so it equals a seed set with
    /// SetSeed only until the next draw.
    /// </summary>
    public static int Seed(Section _Section = Section.Generic)
    {
        return m_RandomEntries[(int)_Section].m_Seed;
    }
    public static void SetSeed(int Seed, Section _Section = Section.Generic)
    {
        m_RandomEntries[(int)_Section].m_Seed = Seed;
    }

    public class RandomEntry
    {
        public int m_Seed;

        public RandomEntry()
        {
            // Unity's integer Range excludes its maximum, so the starting state lies from 0 to
            // int.MaxValue - 1 and differs per run unless reseeded.
            m_Seed = UnityEngine.Random.Range(0, int.MaxValue);
        }

        /// <summary>
        /// Returns a tool agnostic random non-negative integer.
        /// </summary>
        int RandomValue()
        {
            // Runs three linear congruential steps on a 32-bit unsigned state that wraps on
            // overflow. Bits above the lowest 16 supply 11, 10 and 10 bits, packed into a 31-bit
            // result. The last state is stored for the next call.
            uint z = (uint)m_Seed;
            z = (1103515245 * z + 12345);
            uint result = (z >> 16) & 2047;

            z = (1103515245 * z + 12345);
            result = result << 10;
            result = result ^ ((z >> 16) & 1023);

            z = (1103515245 * z + 12345);
            result = result << 10;
            result = result ^ ((z >> 16) & 1023);
            
            m_Seed = (int)z;

            return (int)result & 0x7fffffff;
        }

        public void Setseed(int Seed)
        {
            m_Seed = Seed;
        }

        public int Range(int MinValue, int MaxValue)
        {
            // Both bounds are inclusive. For Range(1, 6), _Range is 6, and the draw is capped at
            // 0.9999 so the largest result is int(5.9994) + 1 = 6, never 7.
            int _Range = (MaxValue + 1) - MinValue;
            int R = (int)(Mathf.Min(FloatValue(), 0.9999f) * _Range) + MinValue;
            return R;
        }
        public float Range(float MinValue, float MaxValue)
        {
            float _Range = (MaxValue) - MinValue;
            // Both ends can be returned, because FloatValue can reach exactly 1.
            return (FloatValue() * _Range + MinValue);
        }

        public int IntValue()
        {
            return RandomValue();
        }

        public float FloatValue()
        {
            // The 31-bit draw is divided by int.MaxValue, so the result lies from 0 to 1, and the
            // top draw gives exactly 1 after float rounding.
            return (float)((float)IntValue()/(float)int.MaxValue);
        }

    }

}
