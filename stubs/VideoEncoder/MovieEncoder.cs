// Stand-in for the device's screen-video encoder (the phone's hardware encoder behind the screen
// recorder). It writes a plain movie file instead of H.264: the text "MPNG1", a line of JSON
// (width, height, frame rate, quality and the recording's information), then one record per frame:
// the frame time in milliseconds (Int64), the PNG length (Int32) and the PNG bytes.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace VideoEncoder
{
    public class MovieEncoder
    {
        private readonly BinaryWriter m_Writer;

        /// <summary>Creates (or overwrites) the file at path and writes its header.</summary>
        public MovieEncoder(string path, int width, int height, int frameRate, string quality, IDictionary<string, string> info)
        {
            Path = path;
            var header = new Dictionary<string, object>
            {
                ["width"] = width,
                ["height"] = height,
                ["frameRate"] = frameRate,
                ["quality"] = quality,
                ["info"] = info
            };
            m_Writer = new BinaryWriter(File.Create(path));
            m_Writer.Write(Encoding.ASCII.GetBytes("MPNG1\n"));
            m_Writer.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(header) + "\n"));
        }

        public string Path { get; private set; }

        public int FrameCount { get; private set; }

        /// <summary>Appends one PNG frame shown at timeMs after the start.</summary>
        public void AddFrame(byte[] png, long timeMs)
        {
            m_Writer.Write(timeMs);
            m_Writer.Write(png.Length);
            m_Writer.Write(png);
            FrameCount++;
        }

        /// <summary>Closes the file.</summary>
        public void Finish()
        {
            m_Writer.Dispose();
        }
    }
}
