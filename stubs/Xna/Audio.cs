// Stand-in for the audio part of XNA 3.1 (Microsoft.Xna.Framework.Audio, XACT), written for this
// project: it needs no files and plays nothing.
namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile) { }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename) { }

        public Cue GetCue(string name) { return new Cue(); }
    }

    public class Cue
    {
        internal Cue() { }

        public void Play() { }
        public void Stop(AudioStopOptions options) { }
    }
}

// Imported by some engine files but unused; the namespace has to exist.
namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer { }
}
