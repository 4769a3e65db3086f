// Replacements for the two NAudio classes that need Windows DLLs (ACM, DirectSound).
// Mp3FileReader decodes for real with NLayer; DirectSoundOut is a stand-in for the sound device:
// it reads its provider at real-time pace and drops the bytes.
using System.Threading;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : WaveStream
    {
        private readonly MpegFile mpegFile;
        private readonly WaveFormat waveFormat;

        public Mp3FileReader(string mp3FileName)
        {
            mpegFile = new MpegFile(mp3FileName);
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mpegFile.SampleRate, mpegFile.Channels);
        }

        public override WaveFormat WaveFormat { get { return waveFormat; } }
        public override long Length { get { return mpegFile.Length; } }
        public override long Position { get { return mpegFile.Position; } set { mpegFile.Position = value; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return mpegFile.ReadSamples(buffer, offset, count - count % 4);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mpegFile.Dispose();
            base.Dispose(disposing);
        }
    }

    public class DirectSoundOut
    {
        private IWaveProvider provider;
        private volatile PlaybackState state = PlaybackState.Stopped;
        private Thread thread;

        public PlaybackState PlaybackState { get { return state; } }

        public void Init(IWaveProvider waveProvider) { provider = waveProvider; }

        public void Play()
        {
            bool wasStopped = state == PlaybackState.Stopped;
            state = PlaybackState.Playing;
            if (wasStopped)
                (thread = new Thread(PlaybackThread) { IsBackground = true }).Start();
        }

        public void Pause()
        {
            if (state == PlaybackState.Playing)
                state = PlaybackState.Paused;
        }

        public void Stop() { state = PlaybackState.Stopped; }

        // Releases the device: stops and waits for the last read, so the provider can be disposed.
        public void Dispose()
        {
            Stop();
            if (thread != null)
                thread.Join();
        }

        private void PlaybackThread()
        {
            // About 100 ms of sound a read.
            byte[] buffer = provider == null ? null : new byte[provider.WaveFormat.AverageBytesPerSecond / 10];
            while (state != PlaybackState.Stopped)
            {
                if (state == PlaybackState.Playing && (provider == null || provider.Read(buffer, 0, buffer.Length) == 0))
                    state = PlaybackState.Stopped;
                else
                    Thread.Sleep(100);
            }
        }
    }
}
