// Stand-in for the EasyAR SDK: the video player behaviour. Nothing is decoded or drawn: Open checks
// the file and reads its duration and frame size (from an MP4's header, else a fixed 3 seconds),
// and playback is a clock that reaches the end after that duration.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace EasyAR
{
    public class VideoPlayerBaseBehaviour : MonoBehaviour
    {
        public enum VideoType
        {
            Normal,
            FullTransparent,
            TransparentChannel,
        }

        public enum ScaleMode
        {
            Default,
        }

        public enum ScalePlane
        {
            Y,
        }

        private const int Default_Duration_Ms = 3000;

        public event EventHandler VideoReadyEvent;
        public event EventHandler VideoReachEndEvent;

        public string Path;
        public StorageType Storage = StorageType.Absolute;
        public VideoType Type = VideoType.Normal;
        public bool EnableAutoPlay;
        public bool EnableLoop;
        public float Volume = 1f;
        // Kept for the caller; there is no rendering to scale.
        public ScaleMode VideoScaleMode = ScaleMode.Default;
        public float VideoScaleFactorBase = 1f;
        public ScalePlane VideoScalePlane = ScalePlane.Y;

        private bool m_IsOpen;
        private bool m_IsPlaying;
        private int m_DurationMs;
        private int m_Width;
        private int m_Height;
        private int m_PositionMs;
        private DateTime m_PlayStartedUtc;

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Opens the file at Path. When it exists, VideoReadyEvent is raised (and playback starts
        /// when EnableAutoPlay is set). False when the file is missing.
        /// </summary>
        public bool Open()
        {
            Close();
            if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
            {
                Debug.LogWarning("Video file not found: " + Path);
                return false;
            }
            if (!ReadMp4Info(Path, out m_DurationMs, out m_Width, out m_Height) || m_DurationMs <= 0)
            {
                m_DurationMs = Default_Duration_Ms;
            }
            m_IsOpen = true;
            if (VideoReadyEvent != null)
            {
                VideoReadyEvent(this, EventArgs.Empty);
            }
            if (EnableAutoPlay)
            {
                Play();
            }
            return true;
        }

        public void Close()
        {
            m_IsOpen = false;
            m_IsPlaying = false;
            m_PositionMs = 0;
        }

        public bool Play()
        {
            if (!m_IsOpen)
            {
                return false;
            }
            if (!m_IsPlaying)
            {
                if (m_PositionMs >= m_DurationMs)
                {
                    m_PositionMs = 0;
                }
                m_PlayStartedUtc = DateTime.UtcNow;
                m_IsPlaying = true;
            }
            return true;
        }

        public bool Pause()
        {
            if (!m_IsOpen)
            {
                return false;
            }
            m_PositionMs = CurPosition();
            m_IsPlaying = false;
            return true;
        }

        public bool Stop()
        {
            if (!m_IsOpen)
            {
                return false;
            }
            m_IsPlaying = false;
            m_PositionMs = 0;
            return true;
        }

        /// <summary>Moves to position (milliseconds), kept within the video.</summary>
        public bool Seek(int position)
        {
            if (!m_IsOpen)
            {
                return false;
            }
            m_PositionMs = Math.Max(0, Math.Min(position, m_DurationMs));
            m_PlayStartedUtc = DateTime.UtcNow;
            return true;
        }

        public int Width()
        {
            return m_IsOpen ? m_Width : 0;
        }

        public int Height()
        {
            return m_IsOpen ? m_Height : 0;
        }

        /// <summary>Length in milliseconds; 0 when not open.</summary>
        public int Duration()
        {
            return m_IsOpen ? m_DurationMs : 0;
        }

        /// <summary>Position in milliseconds.</summary>
        public int CurPosition()
        {
            if (!m_IsPlaying)
            {
                return m_PositionMs;
            }
            double elapsed = (DateTime.UtcNow - m_PlayStartedUtc).TotalMilliseconds;
            return (int)Math.Min(m_DurationMs, m_PositionMs + elapsed);
        }

        // Each frame: at the end, raise VideoReachEndEvent, then start over (loop) or stop there.
        // Polled in Update rather than a coroutine, so a player hidden and shown again (which
        // stops its coroutines) still reaches its end.
        private void Update()
        {
            if (m_IsOpen && m_IsPlaying && CurPosition() >= m_DurationMs)
            {
                if (EnableLoop)
                {
                    m_PositionMs = 0;
                    m_PlayStartedUtc = DateTime.UtcNow;
                }
                else
                {
                    m_IsPlaying = false;
                    m_PositionMs = m_DurationMs;
                }
                if (VideoReachEndEvent != null)
                {
                    VideoReachEndEvent(this, EventArgs.Empty);
                }
            }
        }

        // Reads the movie header (duration) and the first track header with a frame size of an
        // ISO/MP4 file. False when the file is not such a file.
        private static bool ReadMp4Info(string path, out int durationMs, out int width, out int height)
        {
            durationMs = 0;
            width = 0;
            height = 0;
            try
            {
                using (FileStream stream = File.OpenRead(path))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    long moovStart, moovEnd;
                    if (!FindBox(reader, 0, stream.Length, "moov", out moovStart, out moovEnd))
                    {
                        return false;
                    }
                    long start, end;
                    if (FindBox(reader, moovStart, moovEnd, "mvhd", out start, out end))
                    {
                        stream.Position = start;
                        int version = reader.ReadByte();
                        stream.Position = start + 4 + (version == 1 ? 16 : 8);
                        long timescale = ReadUInt32(reader);
                        long duration = version == 1 ? (long)ReadUInt64(reader) : ReadUInt32(reader);
                        if (timescale > 0)
                        {
                            durationMs = (int)Math.Min(int.MaxValue, duration * 1000 / timescale);
                        }
                    }
                    long trakStart = moovStart;
                    long trakBoxStart, trakEnd;
                    while (width == 0 && FindBox(reader, trakStart, moovEnd, "trak", out trakBoxStart, out trakEnd))
                    {
                        if (FindBox(reader, trakBoxStart, trakEnd, "tkhd", out start, out end))
                        {
                            stream.Position = start;
                            int version = reader.ReadByte();
                            // flags, times, track id, reserved, duration, reserved, layer,
                            // alternate group, volume, reserved, matrix; then 16.16 width/height.
                            stream.Position = start + 4 + (version == 1 ? 32 : 20) + 52;
                            width = (int)(ReadUInt32(reader) >> 16);
                            height = (int)(ReadUInt32(reader) >> 16);
                        }
                        trakStart = trakEnd;
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Finds the first box of that type among the boxes in [from, to); gives its content range.
        private static bool FindBox(BinaryReader reader, long from, long to, string type, out long contentStart, out long boxEnd)
        {
            Stream stream = reader.BaseStream;
            long position = from;
            while (position + 8 <= to)
            {
                stream.Position = position;
                long size = ReadUInt32(reader);
                string boxType = Encoding.ASCII.GetString(reader.ReadBytes(4));
                long header = 8;
                if (size == 1)
                {
                    size = (long)ReadUInt64(reader);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = to - position;
                }
                if (size < header)
                {
                    break;
                }
                if (boxType == type)
                {
                    contentStart = position + header;
                    boxEnd = Math.Min(position + size, to);
                    return true;
                }
                position += size;
            }
            contentStart = 0;
            boxEnd = 0;
            return false;
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static ulong ReadUInt64(BinaryReader reader)
        {
            return ((ulong)ReadUInt32(reader) << 32) | ReadUInt32(reader);
        }
    }
}
