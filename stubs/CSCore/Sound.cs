// Stand-in for CSCore (the sound library): the WAV reader and the two sound outputs the client's
// SoundEffectsViewModel plays alarm sounds through, carried out by NAudio.
using System;
using System.IO;

namespace CSCore
{
    public interface IWaveSource : IDisposable
    {
    }
}

namespace CSCore.Codecs.WAV
{
    public class WaveFileReader : IWaveSource
    {
        public WaveFileReader(Stream stream)
        {
            Reader = new NAudio.Wave.WaveFileReader(stream);
        }

        internal NAudio.Wave.WaveFileReader Reader { get; }

        public void Dispose()
        {
            Reader.Dispose();
        }
    }
}

namespace CSCore.SoundOut
{
    public interface ISoundOut : IDisposable
    {
        void Initialize(IWaveSource source);

        void Play();

        void Stop();
    }

    public abstract class NAudioSoundOut : ISoundOut
    {
        protected abstract NAudio.Wave.IWavePlayer Player { get; }

        public void Initialize(IWaveSource source)
        {
            Player.Init(((Codecs.WAV.WaveFileReader)source).Reader);
        }

        public void Play() => Player.Play();

        public void Stop() => Player.Stop();

        public void Dispose() => Player.Dispose();
    }

    public class WasapiOut : NAudioSoundOut
    {
        private readonly NAudio.Wave.WasapiOut player = new NAudio.Wave.WasapiOut();

        protected override NAudio.Wave.IWavePlayer Player => player;

        /// <summary>
        /// WASAPI came with Windows Vista (NT 6.0).
        /// </summary>
        public static bool IsSupportedOnCurrentPlatform =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
    }

    public class DirectSoundOut : NAudioSoundOut
    {
        private readonly NAudio.Wave.DirectSoundOut player = new NAudio.Wave.DirectSoundOut();

        protected override NAudio.Wave.IWavePlayer Player => player;
    }
}
