// Stand-in for XNA Framework 3.1: XACT audio. Silent: engines, banks and cues accept every call and play nothing.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        Immediate
    }

    public struct AudioCategory
    {
        public void SetVolume(float volume)
        {
        }
    }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile, TimeSpan lookAheadTime, Guid rendererId)
        {
        }

        public void Update()
        {
        }

        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory();
        }

        public void SetGlobalVariable(string name, float value)
        {
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string filename)
        {
        }
    }

    public class Cue
    {
        public void Play()
        {
        }

        public void Stop(AudioStopOptions options)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        /// <summary>
        /// Any name gives a fresh cue here, unlike XNA, where a name missing from the sound bank
        /// makes GetCue throw.
        /// </summary>
        public Cue GetCue(string name)
        {
            return new Cue();
        }

        public void PlayCue(string name)
        {
        }
    }
}
