// Stand-in for Xamarin.Android's Android.Media (SoundPool, AudioManager, Stream): there is no
// sound device, so they keep the samples, streams and volumes the game sets, and play nothing.
using System.Collections.Generic;
using Android.Content;

namespace Android.Media
{
    public enum Stream { Music = 3 }

    public class AudioManager
    {
        const int MaxMusicVolume = 15;
        readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();

        public int GetStreamVolume(Stream stream) { lock (volumes) return volumes.TryGetValue(stream, out int v) ? v : MaxMusicVolume; }
        public int GetStreamMaxVolume(Stream stream) => MaxMusicVolume;
    }

    public class SoundPool
    {
        class Playing { public int Sample, Loop; public float Left, Right, Rate; }

        readonly int maxStreams;
        readonly Dictionary<int, int> samples = new Dictionary<int, int>();      // sample id -> resource id
        readonly Dictionary<int, Playing> streams = new Dictionary<int, Playing>();
        int nextSample = 1, nextStream = 1;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { this.maxStreams = maxStreams; }

        /// <summary>Loads a raw resource; returns its sample id.</summary>
        public int Load(Context context, int resId, int priority)
        {
            lock (samples) { samples[nextSample] = resId; return nextSample++; }
        }

        /// <summary>Starts a sample; returns the stream id, or 0 when the sample is unknown.</summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            lock (samples)
            {
                if (!samples.ContainsKey(soundID)) return 0;
                if (streams.Count >= maxStreams) streams.Remove(nextStream - maxStreams);
                streams[nextStream] = new Playing { Sample = soundID, Left = leftVolume, Right = rightVolume, Loop = loop, Rate = rate };
                return nextStream++;
            }
        }

        public void Stop(int streamID) { lock (samples) streams.Remove(streamID); }

        public void SetVolume(int streamID, float leftVolume, float rightVolume)
        {
            lock (samples)
            {
                if (streams.TryGetValue(streamID, out var p)) { p.Left = leftVolume; p.Right = rightVolume; }
            }
        }
    }
}
