// Stand-in for the Unity engine: audio sources that keep their settings and play time but make no sound, clips, filters and mixers.
// No audio assets are loaded: a placeholder clip (Resources.Load of any name) lasts one second, so a one-shot
// ends a second after it starts and a loop keeps going.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// AudioSource plays nothing and only keeps time: it works out its play position from the frame
    /// clock, its start offset and the absolute value of pitch. Play, Pause, UnPause, Stop and the
    /// time setters work by resetting m_StartOffset and m_PlayStart along with the playing and
    /// paused flags. Mixers store whatever floats they are given, and filters, listeners and reverb
    /// zones only hold their settings.
    /// </summary>
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public static class AudioSettings
    {
        // The audio clock follows the frame clock, unaffected by timeScale.
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; } = 44100;
        public int frequency { get; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing;
        bool m_Paused;
        double m_PlayStart;
        float m_StartOffset;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public float pitch { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public float spatialBlend { get; set; }
        [field: SerializeField] public bool bypassReverbZones { get; set; }
        [field: SerializeField] public float minDistance { get; set; } = 1f;
        [field: SerializeField] public float maxDistance { get; set; } = 500f;
        [field: SerializeField] public float spread { get; set; }
        [field: SerializeField] public float reverbZoneMix { get; set; } = 1f;
        [field: SerializeField] public float panStereo { get; set; }
        [field: SerializeField] public float dopplerLevel { get; set; } = 1f;
        [field: SerializeField] public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        [field: SerializeField] public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed { get { return m_StartOffset + (m_Paused ? 0f : Math.Max(0f, (float)(AudioSettings.dspTime - m_PlayStart)) * Math.Abs(pitch)); } }
        bool ReachedEnd { get { return clip != null && !loop && clip.length > 0f && Elapsed >= clip.length; } }

        // Playing lasts from Play until Stop, or until a non-looping clip of known length has run out.
        public bool isPlaying { get { return m_Playing && !m_Paused && !ReachedEnd; } }

        public float time
        {
            get
            {
                if (!m_Playing) return m_StartOffset;
                if (ReachedEnd) return 0f;
                float t = Elapsed;
                return clip != null && clip.length > 0f ? t % clip.length : t;
            }
            set
            {
                m_StartOffset = Math.Max(0f, value);
                m_PlayStart = AudioSettings.dspTime;
            }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f; }
        }

        public void Play()
        {
            if (isPlaying || ReachedEnd) m_StartOffset = 0f;
            m_Playing = true;
            m_Paused = false;
            m_PlayStart = AudioSettings.dspTime;
        }

        public void PlayScheduled(double time)
        {
            Play();
            m_PlayStart = Math.Max(time, AudioSettings.dspTime);
        }

        public void SetScheduledStartTime(double time) { if (m_Playing) m_PlayStart = time; }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_StartOffset = 0f;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_StartOffset = Elapsed;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_PlayStart = AudioSettings.dspTime;
        }

        /// <summary>
        /// Unity plays the clip once on top of the source's current sound, but this stub does
        /// nothing, so isPlaying, time and clip stay unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class AudioListener : Behaviour { }
    public class AudioReverbZone : Behaviour { }

    public class AudioLowPassFilter : Behaviour
    {
        [field: SerializeField] public float cutoffFrequency { get; set; } = 5000f;
    }

    public class AudioHighPassFilter : Behaviour
    {
        [field: SerializeField] public float cutoffFrequency { get; set; } = 5000f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        AudioMixerGroup[] m_Groups;

        /// <summary>
        /// Any name is accepted and true is returned, whereas Unity returns false for a name that
        /// is not an exposed parameter. GetFloat here finds only names that were set earlier.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Values.TryGetValue(name, out value); }

        // Every mixer has its Master group and, here, no other.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (m_Groups == null) m_Groups = new[] { new AudioMixerGroup { name = "Master" } };
            return Array.FindAll(m_Groups, g => g.name.StartsWith(subPath ?? "", StringComparison.Ordinal));
        }
    }
}
