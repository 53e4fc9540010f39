/*
 * Audio filter component that, for each buffer on the audio thread, measures every channel's mean,
 * RMS and maximum sample. It keeps those measurements for the last m_duration seconds of DSP time
 * and finds each channel's highest maximum in that window together with its time. Results are
 * built in m_tmpData and then copied into m_data under a lock on m_window. GetData copies m_data
 * out under the same lock, so readers on other threads get a consistent copy of a whole result.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioFilterMeasureVolume : MonoBehaviour
{
    [SerializeField]
    private float m_duration = 1.0f;

    /// <summary>
    /// Holds one entry per channel per buffer in time order, so the oldest entries are always at
    /// the front.
    /// </summary>
    private Queue<Data> m_window = new Queue<Data>(512);
    /// <summary>
    /// m_data is the published result that GetData reads; m_tmpData is the audio thread's working
    /// copy.
    /// </summary>
    private ChannelData[] m_data = new ChannelData[2];
    private ChannelData[] m_tmpData = new ChannelData[2];

    public struct ChannelData
    {
        public float LastAvg;
        public float LastRms;
        public float LastMax;
        public float PeakValue;
        /// <summary>
        /// DSP time of the buffer that produced PeakValue.
        /// </summary>
        public double PeakValueTime;

        public void Reset(float avg, float rms, float max)
        {
            LastAvg = avg;
            LastRms = rms;
            LastMax = max;
            // The peak starts at float.MinValue so the first windowed maximum always replaces it.
            PeakValue = float.MinValue;
            PeakValueTime = 0.0f;
        }

        /// <summary>
        /// Multiplies the levels and peak in place; the peak time is left unchanged.
        /// </summary>
        public void Scale(float multiplier)
        {
            LastAvg *= multiplier;
            LastRms *= multiplier;
            LastMax *= multiplier;
            PeakValue *= multiplier;
        }
    }

    private struct Data
    {
        public int Channel;
        public float Avg;
        public float Rms;
        public float Max;
        public double Time;
    }

    /// <summary>
    /// Copies the latest result into the caller's array, creating a new one when it is null or the
    /// wrong length, so repeated calls can reuse one array.
    /// </summary>
    public void GetData(ref ChannelData[] data)
    {
        lock (m_window)
        {
            if (data == null || data.Length != m_data.Length)
            {
                data = new ChannelData[m_data.Length];
            }

            System.Array.Copy(m_data, data, m_data.Length);
        }
    }

    private void OnAudioFilterRead(float[] data, int channels)
    {
        double time = AudioSettings.dspTime;
        // Samples are interleaved, so each channel has Length / channels samples; for example,
        // 2048 floats in stereo give 1024 per channel.
        int samples = data.Length / channels;

        // A change in channel count replaces the working array and clears the window, because the
        // stored entries hold channel indexes from the old layout.
        if (m_tmpData.Length != channels)
        {
            m_tmpData = new ChannelData[channels];
            m_window.Clear();
        }

        // Drops entries older than m_duration; with a 1 second duration, an entry stamped 10.2 is
        // removed once time passes 11.2.
        while (m_window.Count > 0 && m_window.Peek().Time + m_duration < time)
        {
            m_window.Dequeue();
        }

        for (int i = 0; i < channels; i++)
        {
            Data measurement = new Data();
            measurement.Avg = 0.0f;
            measurement.Rms = 0.0f;
            measurement.Max = float.MinValue;
            measurement.Channel = i;
            measurement.Time = time;

            for (int j0 = 0; j0 < samples; j0++)
            {
                // Sample j of channel i is at i + j * channels in the interleaved buffer.
                float value = data[i + j0 * channels];
                measurement.Avg += value;
                measurement.Rms += value * value;
                measurement.Max = System.Math.Max(measurement.Max, value);
            }

            measurement.Avg /= samples;
            measurement.Rms = Mathf.Sqrt(measurement.Rms / (float)samples);
            m_window.Enqueue(measurement);

            // Stores this buffer's values and clears the peak before the window scan below.
            m_tmpData[i].Reset(measurement.Avg, measurement.Rms, measurement.Max);
        }

        // Scans the whole window, including the entries just added, for each channel's highest
        // maximum and the time it occurred.
        foreach (Data measurement in m_window)
        {
            ref ChannelData channelData = ref m_tmpData[measurement.Channel];
            if (measurement.Max > channelData.PeakValue)
            {
                channelData.PeakValue = measurement.Max;
                channelData.PeakValueTime = measurement.Time;
            }
        }

        // Resizing and copying both happen inside the lock that GetData also takes.
        lock (m_window)
        {
            if (m_data.Length != m_tmpData.Length)
            {
                m_data = new ChannelData[m_tmpData.Length];
            }

            System.Array.Copy(m_tmpData, m_data, m_tmpData.Length);
        }
    }
}
