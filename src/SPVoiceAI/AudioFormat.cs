/*
 * Converts Unity AudioClips to 16-bit little-endian PCM bytes or to WAV file bytes, and turns
 * synthesized PCM back into a clip. ClipFormatToWav calls ClipFormatToByte and puts a 44-byte RIFF
 * header in front of its samples. ByteFormatToClip always builds a 16 kHz mono clip, whatever rate
 * the bytes were made at.
 */
using System.IO;
using UnityEngine;

namespace SPVoiceAI
{
    /// <summary>
    /// Converts between AudioClip and 16-bit little-endian PCM, plain or as a WAV file.
    /// </summary>
    public class AudioFormat
    {
        //合成音频的采样率
        private const int QTTSFrequency = 16000;
        private const int QTTSChannels = 1;
        //WAV头长度
        private const int WavHeaderSize = 44;

        /// <summary>
        /// 音频转为16位PCM（识别用），clip 为空则返回null
        /// </summary>
        public byte[] ClipFormatToByte(AudioClip clip)
        {
            if (clip == null)
            {
                return null;
            }

            float[] samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);

            byte[] data = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length; ++i)
            {
                // The clamp keeps out-of-range samples from wrapping when cast to short; for
                // example, 0.5 gives 16383, written low byte first as 0xFF, 0x3F.
                short value = (short)(Mathf.Clamp(samples[i], -1f, 1f) * short.MaxValue);
                data[i * 2] = (byte)(value & 0xff);
                data[i * 2 + 1] = (byte)((value >> 8) & 0xff);
            }
            return data;
        }

        /// <summary>
        /// 音频转为WAV文件数据，clip 为空则返回null
        /// </summary>
        public byte[] ClipFormatToWav(AudioClip clip)
        {
            byte[] pcm = ClipFormatToByte(clip);
            if (pcm == null)
            {
                return null;
            }

            int channels = clip.channels;
            int frequency = clip.frequency;

            using (MemoryStream stream = new MemoryStream(WavHeaderSize + pcm.Length))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // With BinaryWriter's default UTF-8 encoding, each of these ASCII chars is
                    // written as a single byte.
                    writer.Write(new char[] { 'R', 'I', 'F', 'F' });
                    // This RIFF size leaves out the 8 bytes of "RIFF" and the size field itself,
                    // so it equals 36 plus the data length.
                    writer.Write(WavHeaderSize - 8 + pcm.Length);
                    writer.Write(new char[] { 'W', 'A', 'V', 'E' });
                    writer.Write(new char[] { 'f', 'm', 't', ' ' });
                    // The fmt chunk holds 16 bytes, and format tag 1 marks uncompressed PCM.
                    writer.Write(16);
                    writer.Write((short)1);
                    writer.Write((short)channels);
                    writer.Write(frequency);
                    // Byte rate is frequency times channels times 2 bytes; for example, 16000 Hz
                    // mono gives 32000.
                    writer.Write(frequency * channels * 2);
                    writer.Write((short)(channels * 2));
                    writer.Write((short)16);
                    writer.Write(new char[] { 'd', 'a', 't', 'a' });
                    writer.Write(pcm.Length);
                    writer.Write(pcm);
                    writer.Flush();
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// 16位PCM（合成结果，16 kHz 单声道）转为音频，数据为空则返回null
        /// </summary>
        public AudioClip ByteFormatToClip(byte[] data)
        {
            if (data == null || data.Length < 2)
            {
                return null;
            }

            // Integer division drops an odd trailing byte; for example, 5 bytes give 2 samples.
            float[] samples = new float[data.Length / 2];
            for (int i = 0; i < samples.Length; ++i)
            {
                // The cast to short restores the sign, so the bytes 0xFF, 0xFF become -1.
                short value = (short)(data[i * 2] | (data[i * 2 + 1] << 8));
                samples[i] = value / (float)short.MaxValue;
            }

            AudioClip clip = AudioClip.Create("QTTSSound", samples.Length / QTTSChannels, QTTSChannels, QTTSFrequency, false, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
