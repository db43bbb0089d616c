// Stand-in for the Unity engine: AudioClip (samples in memory), AudioSource (plays in real time, no sound
// output; a real spectrum of the clip at the play position), FFTWindow and Microphone (a clip of silence whose
// record position grows with real time).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        private AudioClip()
        {
        }

        internal override Object CloneAsset()
        {
            AudioClip copy = (AudioClip)base.CloneAsset();
            copy.m_Data = (float[])m_Data.Clone();
            return copy;
        }

        /// <summary>Sample frames per channel.</summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>Length in seconds.</summary>
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0)
            {
                throw new ArgumentException("Number of channels in created clip must be greater than 0.");
            }
            if (lengthSamples <= 0)
            {
                throw new ArgumentException("Length of created clip must be larger than 0.");
            }
            if (frequency <= 0)
            {
                throw new ArgumentException("Frequency in created clip must be greater than 0.");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>
        /// The _3D argument is ignored here, while in Unity 4 a true _3D made the clip play as
        /// positional 3D sound.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream);
        }

        /// <summary>
        /// Fills data with interleaved samples from the sample frame offsetSamples on, wrapping
        /// round the clip's end.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0)
            {
                return false;
            }
            int start = ((offsetSamples % samples) + samples) % samples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = m_Data[(start + i) % m_Data.Length];
            }
            return true;
        }

        /// <summary>Writes interleaved samples from the sample frame offsetSamples on, wrapping round the clip's end.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0)
            {
                return false;
            }
            int start = ((offsetSamples % samples) + samples) % samples * channels;
            int count = Math.Min(data.Length, m_Data.Length);
            for (int i = 0; i < count; i++)
            {
                m_Data[(start + i) % m_Data.Length] = data[i];
            }
            return true;
        }

        internal float Sample(int frame, int channel)
        {
            return m_Data[frame * channels + channel];
        }
    }

    public enum FFTWindow
    {
        /// <summary>
        /// Only this member is defined; Unity's enum also has Rectangular, Triangle, Hamming,
        /// Hanning and Blackman at 0 through 4.
        /// </summary>
        BlackmanHarris = 5
    }

    public sealed class AudioSource : Behaviour
    {
        private static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        private AudioClip m_Clip;
        private bool m_Playing;
        private bool m_Paused;
        // Clip position in seconds at m_StartClock, while playing; the position itself while paused or stopped.
        private double m_StartPosition;
        private double m_StartClock;
        private float m_Pitch = 1f;

        /// <summary>
        /// Any value is kept here, and GetSpectrumData scales by it as set, while Unity clamps
        /// volume to the range 0 to 1.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        /// <summary>Kept as set; this stand-in starts a source only through Play.</summary>
        public bool playOnAwake { get; set; } = true;

        private static double Now { get { return s_Clock.Elapsed.TotalSeconds; } }

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(value, m_Clip))
                {
                    Stop();
                }
                m_Clip = value;
            }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                double pos = RawPosition();
                m_Pitch = value;
                m_StartPosition = pos;
                m_StartClock = Now;
            }
        }

        private double RawPosition()
        {
            if (!m_Playing)
            {
                return m_StartPosition;
            }
            // A negative pitch moves the position forward just as a positive one does, while in
            // Unity a negative pitch plays the clip backwards.
            return m_StartPosition + (Now - m_StartClock) * Math.Abs(m_Pitch);
        }

        /// <summary>Ends playback once a non-looping clip has run out.</summary>
        private void Advance()
        {
            if (m_Playing && (m_Clip == null || (!loop && RawPosition() >= m_Clip.length)))
            {
                m_Playing = false;
                m_Paused = false;
                m_StartPosition = 0;
            }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing;
            }
        }

        /// <summary>Play position in seconds within the clip.</summary>
        private float PlayPosition()
        {
            Advance();
            if (m_Clip == null || m_Clip.length <= 0f)
            {
                return 0f;
            }
            double pos = RawPosition();
            return (float)(loop ? pos % m_Clip.length : Math.Min(pos, m_Clip.length));
        }

        /// <summary>Starts the clip; after Pause it goes on from where it was paused, otherwise from the start.</summary>
        public void Play()
        {
            Advance();
            if (m_Clip == null)
            {
                return;
            }
            if (!m_Paused && m_Playing)
            {
                m_StartPosition = 0;
            }
            else if (!m_Paused)
            {
                m_StartPosition = m_StartPosition >= m_Clip.length ? 0 : m_StartPosition;
            }
            m_Paused = false;
            m_Playing = true;
            m_StartClock = Now;
        }

        public void Pause()
        {
            Advance();
            if (m_Playing)
            {
                m_StartPosition = RawPosition();
                m_Playing = false;
                m_Paused = true;
            }
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_StartPosition = 0;
        }

        /// <summary>
        /// Magnitude spectrum (bins 0 .. nyquist) of the 2·n clip samples that end at the play
        /// position, windowed (Blackman-Harris, the one window src asks for) and scaled by volume.
        /// Silent when nothing plays.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (samples == null)
            {
                return;
            }
            Array.Clear(samples, 0, samples.Length);
            int n = samples.Length;
            if (n < 64 || n > 8192 || (n & (n - 1)) != 0)
            {
                Debug.LogError("Length of samples buffer must be a power of two between 64 and 8192.");
                return;
            }
            if (!isPlaying || m_Clip == null || channel < 0 || channel >= m_Clip.channels)
            {
                return;
            }
            int size = n * 2;
            double[] re = new double[size];
            double[] im = new double[size];
            int end = (int)(PlayPosition() * m_Clip.frequency);
            double windowSum = 0;
            for (int i = 0; i < size; i++)
            {
                int frame = end - size + i;
                if (loop)
                {
                    frame = ((frame % m_Clip.samples) + m_Clip.samples) % m_Clip.samples;
                }
                double s = frame >= 0 && frame < m_Clip.samples ? m_Clip.Sample(frame, channel) : 0.0;
                // The window argument is never read: every FFTWindow value gives Blackman-Harris
                // here, while Unity applies the window it is given.
                double w = BlackmanHarris(i, size);
                windowSum += w;
                re[i] = s * w * volume;
            }
            Fft(re, im);
            double scale = windowSum > 0 ? 2.0 / windowSum : 0.0;
            for (int k = 0; k < n; k++)
            {
                samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) * scale);
            }
        }

        private static double BlackmanHarris(int i, int size)
        {
            double x = 2.0 * Math.PI * i / (size - 1);
            return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
        }

        /// <summary>In-place iterative radix-2 FFT (length a power of two).</summary>
        private static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2 * Math.PI / len;
                double wr = Math.Cos(ang);
                double wi = Math.Sin(ang);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k;
                        int b = a + len / 2;
                        double xr = re[b] * cr - im[b] * ci;
                        double xi = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - xr;
                        im[b] = im[a] - xi;
                        re[a] += xr;
                        im[a] += xi;
                        double ncr = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = ncr;
                    }
                }
            }
        }
    }

    /// <summary>One stand-in input device that records silence.</summary>
    public static class Microphone
    {
        private const string Device_Name = "Built-in Microphone";

        private class Recording
        {
            public AudioClip Clip;
            public bool Loop;
            public int Frequency;
            public System.Diagnostics.Stopwatch Clock;
        }

        private static readonly Dictionary<string, Recording> s_Recordings = new Dictionary<string, Recording>();

        /// <summary>
        /// Always this one fixed name, whatever hardware is present, while Unity lists the
        /// machine's real input devices.
        /// </summary>
        public static string[] devices { get { return new string[] { Device_Name }; } }

        private static string Resolve(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) ? Device_Name : deviceName;
        }

        /// <summary>A clip of lengthSec seconds of silence; the recording position runs with real time.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string name = Resolve(deviceName);
            if (name != Device_Name)
            {
                Debug.LogError("Microphone: no such device " + deviceName);
                return null;
            }
            if (lengthSec <= 0 || frequency <= 0)
            {
                Debug.LogError("Microphone: length and frequency must be greater than zero");
                return null;
            }
            AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            lock (s_Recordings)
            {
                s_Recordings[name] = new Recording { Clip = clip, Loop = loop, Frequency = frequency, Clock = System.Diagnostics.Stopwatch.StartNew() };
            }
            return clip;
        }

        public static void End(string deviceName)
        {
            lock (s_Recordings)
            {
                s_Recordings.Remove(Resolve(deviceName));
            }
        }

        public static bool IsRecording(string deviceName)
        {
            lock (s_Recordings)
            {
                Recording r;
                if (!s_Recordings.TryGetValue(Resolve(deviceName), out r))
                {
                    return false;
                }
                // A non-looping recording stops when its clip is full.
                if (!r.Loop && r.Clock.Elapsed.TotalSeconds * r.Frequency >= r.Clip.samples)
                {
                    s_Recordings.Remove(Resolve(deviceName));
                    return false;
                }
                return true;
            }
        }

        /// <summary>The sample frame being written, wrapping round the clip when looping; 0 when not recording.</summary>
        public static int GetPosition(string deviceName)
        {
            lock (s_Recordings)
            {
                Recording r;
                if (!s_Recordings.TryGetValue(Resolve(deviceName), out r))
                {
                    return 0;
                }
                long pos = (long)(r.Clock.Elapsed.TotalSeconds * r.Frequency);
                if (r.Loop)
                {
                    return (int)(pos % r.Clip.samples);
                }
                return (int)Math.Min(pos, r.Clip.samples);
            }
        }
    }
}
