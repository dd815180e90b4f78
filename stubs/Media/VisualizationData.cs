// Stands in for the Xbox 360's music visualization in Microsoft.Xna.Framework.Media
// (VisualizationData and MediaPlayer.GetVisualizationData), which MonoGame lacks. The playing
// song's file is decoded with NVorbis at the time it has been playing, and a 512-sample DFT gives
// 256 frequency bands, each in 0..1 on a 60 dB scale (1 is a full-scale sine). That time is a
// clock of its own, started with the song and held while it is paused, since MonoGame's
// MediaPlayer.PlayPosition runs seconds ahead of what is heard.
using System;
using System.Collections.ObjectModel;
using NVorbis;

namespace Microsoft.Xna.Framework.Media
{
    sealed class VisualizationData
    {
        internal readonly float[] m_Frequencies = new float[256];

        public ReadOnlyCollection<float> Frequencies
        {
            get { return Array.AsReadOnly(m_Frequencies); }
        }
    }

    static class MediaPlayerVisualization
    {
        const int N = 512;
        static Song s_Song;
        static VorbisReader s_Reader;
        static readonly double[] s_Cos = new double[N];
        static readonly System.Diagnostics.Stopwatch s_Clock = new System.Diagnostics.Stopwatch();

        static MediaPlayerVisualization()
        {
            for (int n = 0; n < N; n++)
            {
                s_Cos[n] = Math.Cos(2 * Math.PI * n / N);
            }
        }

        extension(MediaPlayer)
        {
            public static void GetVisualizationData(VisualizationData visualizationData)
            {
                float[] bands = visualizationData.m_Frequencies;
                Array.Clear(bands);
                Song song = MediaPlayer.Queue.ActiveSong;
                if (MediaPlayer.State != MediaState.Playing || song == null)
                {
                    s_Clock.Stop();
                    if (MediaPlayer.State == MediaState.Stopped)
                    {
                        s_Song = null; // played again, it starts from its beginning
                    }
                    return;
                }
                s_Clock.Start();
                if (song != s_Song)
                {
                    s_Clock.Restart();
                    s_Song = song;
                    s_Reader?.Dispose();
                    string szPath = MediaLibrary.PathOf(song);
                    s_Reader = szPath == null ? null : new VorbisReader(szPath);
                }
                if (s_Reader == null)
                {
                    return;
                }
                int iChannels = s_Reader.Channels;
                long lStart = (long)(s_Clock.Elapsed.TotalSeconds * s_Reader.SampleRate);
                s_Reader.SamplePosition = Math.Max(0, Math.Min(lStart, s_Reader.TotalSamples - N));
                float[] samples = new float[N * iChannels];
                int iCount = s_Reader.ReadSamples(samples, 0, samples.Length);
                double[] mono = new double[N];
                for (int i = 0; i < iCount; i++)
                {
                    mono[i / iChannels] += samples[i] / iChannels;
                }
                for (int k = 0; k < bands.Length; k++)
                {
                    double re = 0, im = 0;
                    for (int n = 0; n < N; n++)
                    {
                        re += mono[n] * s_Cos[k * n % N];
                        im -= mono[n] * s_Cos[(k * n + N * 3 / 4) % N];
                    }
                    double magnitude = 2 * Math.Sqrt(re * re + im * im) / N;
                    bands[k] = MathHelper.Clamp((float)(1 + Math.Log10(magnitude) / 3), 0, 1);
                }
            }
        }
    }
}
