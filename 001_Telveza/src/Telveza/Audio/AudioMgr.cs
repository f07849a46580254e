/*
 * Plays XACT sound cues through one lazily created shared instance. Initialize loads the engine,
 * sound bank and wave bank, and must run before any play call, because those calls read the sound
 * bank. Only the current music cue and its name are tracked, so asking for the playing track again
 * does nothing.
 */
using Microsoft.Xna.Framework.Audio;

namespace Telveza.Audio
{
    public class AudioMgr
    {
        private AudioEngine audioEngine;
        private SoundBank soundBank;
        private WaveBank waveBank;

        private static AudioMgr instance;
        public static AudioMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AudioMgr();
                }
                return instance;
            }
        }

        private AudioMgr()
        {
        }

        private Cue currentMusic;
        private string currentMusicStr;
        public Cue PlaySound(string sound)
        {
            // The cue is returned untracked, so stopping it is up to the caller.
            var cue = soundBank.GetCue(sound);
            cue.Play();
            return cue;
        }

        public void PlayMusic(string music)
        {
            if (currentMusicStr == music)
                return;

            if (currentMusic != null)
            {
                // Stopping the old cue first keeps two music tracks from overlapping.
                currentMusic.Stop(AudioStopOptions.Immediate);
            }
            currentMusic = soundBank.GetCue(music);
            currentMusic.Play();
            currentMusicStr = music;
        }

        public void StopMusic()
        {
            if (currentMusic != null)
            {
                currentMusic.Stop(AudioStopOptions.Immediate);
            }
            currentMusic = null;
            // Clearing the name lets a later PlayMusic call restart the same track.
            currentMusicStr = null;
        }

        internal void Initialize()
        {
            audioEngine = new AudioEngine("Content\\Audio\\Audio.xgs");
            soundBank = new SoundBank(audioEngine, "Content\\Audio\\SoundBank.xsb");
            waveBank = new WaveBank(audioEngine, "Content\\Audio\\WaveBank.xwb");
        }

        public string[] MusicTracks
        {
            get
            {
                // A new array is built on each read.
                return new string[]{
                    "FactoryMusic",
                    "LabMonkeyMusic",
                    "ShelterMusic",
                    "MagmaMusic",
                };
            }
        }
    }
}
