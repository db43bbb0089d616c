/*
 * Reads the FFT spectrum of the attached AudioSource and condenses it into one PitchAmplitude
 * value, while letting callers step through the raw bins. SpectrumSampleLevel is an exponent: the
 * buffer holds 2^level bins, clamped to levels 6 to 13, that is 64 to 8192 bins.
 * CalculateSpectrumInfo must run before SpectrumData returns anything but -1. Each call refills
 * the buffer and restarts the bin enumerator. The level is persisted as a string through
 * SaveFields and ReadFields.
 */
using System.Collections;
using UnityEngine;

namespace WelsaBex
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioInfo : VeldeTorSerializeBaseV2
    {
        public static readonly int Default_Spectrum_Sample_Level = 7;
        public static readonly int Min_Spectrum_Sample_Level = 6;
        public static readonly int Max_Spectrum_Sample_Level = 13;

        private static readonly float Pitch_Amplitude_Scale_Factor = 10f;
        private static readonly float Pitch_Amplitude_Add_Factor = 1f;

        private static readonly string Spectrum_Sample_Level_Save_Key = "SpectrumSampleLevel";

        private float[] m_Spectrum;
        private IEnumerator m_SpectrumEnumerator;

        private int m_LastSpectrumSampleLevel;
        private int m_SpectrumSampleLevel;
        public int SpectrumSampleLevel
        {
            get
            {
                // A stored level outside 6..13, such as 0 before anything was set or read, is
                // replaced by the default 7, giving 128 bins.
                if (m_SpectrumSampleLevel < Min_Spectrum_Sample_Level || m_SpectrumSampleLevel > Max_Spectrum_Sample_Level)
                {
                    m_SpectrumSampleLevel = Default_Spectrum_Sample_Level;
                    return m_SpectrumSampleLevel;
                }
                return m_SpectrumSampleLevel;
            }
            set
            {
                // Clamps instead of rejecting: 20 becomes 13 and 3 becomes 6.
                if (value < Min_Spectrum_Sample_Level)
                {
                    m_SpectrumSampleLevel = Min_Spectrum_Sample_Level;
                }
                else if (value > Max_Spectrum_Sample_Level)
                {
                    m_SpectrumSampleLevel = Max_Spectrum_Sample_Level;
                }
                else
                {
                    m_SpectrumSampleLevel = value;
                }
            }
        }

        public float PitchAmplitude { get; private set; }

        public float SpectrumData
        {
            get
            {
                if (m_SpectrumEnumerator != null)
                {
                    // Each read consumes one bin; past the last bin, or before any
                    // CalculateSpectrumInfo call, it returns -1.
                    return m_SpectrumEnumerator.MoveNext() ? (float)m_SpectrumEnumerator.Current : -1;
                }
                return -1;
            }
        }

        public void CalculateSpectrumInfo()
        {
            var selfAudioSource = GetComponent<AudioSource>();

            // The buffer is reallocated only when the level has changed, so repeated calls reuse
            // the same array.
            if (m_Spectrum == null || m_LastSpectrumSampleLevel != SpectrumSampleLevel)
            {
                m_Spectrum = new float[(int)Mathf.Pow(2, SpectrumSampleLevel)];
                m_LastSpectrumSampleLevel = SpectrumSampleLevel;
            }
            // Samples channel 0 with a Blackman-Harris window into the existing buffer.
            selfAudioSource.GetSpectrumData(m_Spectrum, 0, FFTWindow.BlackmanHarris);
            m_SpectrumEnumerator = m_Spectrum.GetEnumerator();
            float tmpPitchAmplitude = 0;
            // Starts at 1, so bin 0 is left out of the sum.
            int index = 1;
            while (index < m_Spectrum.Length)
            {
                tmpPitchAmplitude += m_Spectrum[index++];
            }
            // A bin sum of 0.25 gives 0.25 * 10 + 1 = 3.5; total silence gives 1.
            PitchAmplitude = (tmpPitchAmplitude * Pitch_Amplitude_Scale_Factor) + Pitch_Amplitude_Add_Factor;
        }

        public override void SaveFields()
        {
            base.SaveFields();

            AddSerializeVariable(Spectrum_Sample_Level_Save_Key, m_SpectrumSampleLevel.ToString());
        }

        public override void ReadFields()
        {
            base.ReadFields();

            // int.Parse throws unless the stored string is a valid integer; an out-of-range level
            // is corrected later by the getter.
            m_SpectrumSampleLevel = int.Parse(GetSerializeVariable(Spectrum_Sample_Level_Save_Key));
        }
    }
}
