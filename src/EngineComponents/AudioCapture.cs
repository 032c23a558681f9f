namespace TorveDor.EngineComponents
{
    using System;
    using System.Linq;
    using System.Threading;
    using NAudio.CoreAudioApi;
    using NAudio.Dsp;
    using NAudio.Wave;

    /// <summary>
    /// Captures audio through WASAPI and keeps the newest FFT frame for the spectrograph.
    /// </summary>
    public static class AudioCapture
    {
        public static int AudioSampleRate;
        public static float masterPeakValue;
        // A frame is 2^FftExponent samples.
        private const int FftExponent = 10;
        private static Complex[] frame;
        private static Complex[] buffer = new Complex[1 << FftExponent];
        private static int filled;
        private static ManualResetEvent stopRequested = new ManualResetEvent(false);

        /// <summary>
        /// Captures the chosen device until Stop is called. An empty choice, or one that is no
        /// longer active, captures the default output through loopback.
        /// </summary>
        public static void Start()
        {
            stopRequested.Reset();
            var enumerator = new MMDeviceEnumerator();
            var device = enumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active)
                .FirstOrDefault(d => d.ID == Properties.Settings.Default.AudioDevice)
                ?? enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            using (var capture = device.DataFlow == DataFlow.Render ? new WasapiLoopbackCapture(device) : new WasapiCapture(device))
            {
                AudioSampleRate = capture.WaveFormat.SampleRate;
                capture.DataAvailable += (sender, e) => AddSamples(e.Buffer, e.BytesRecorded, capture.WaveFormat.Channels, device);
                capture.StartRecording();
                stopRequested.WaitOne();
            }
            frame = null;
        }

        public static void Stop()
        {
            stopRequested.Set();
        }

        /// <summary>
        /// The newest frame, or null before the first one.
        /// </summary>
        public static Complex[] GetFrame()
        {
            return frame;
        }

        private static void AddSamples(byte[] data, int length, int channels, MMDevice device)
        {
            masterPeakValue = device.AudioMeterInformation.MasterPeakValue;
            // WASAPI shares audio as 32-bit floats. The channels are mixed to mono.
            for (int i = 0; i + 4 * channels <= length; i += 4 * channels)
            {
                float sample = 0;
                for (int c = 0; c < channels; c++)
                {
                    sample += BitConverter.ToSingle(data, i + 4 * c);
                }
                buffer[filled].X = (float)(sample / channels * FastFourierTransform.HammingWindow(filled, buffer.Length));
                buffer[filled].Y = 0;
                if (++filled == buffer.Length)
                {
                    FastFourierTransform.FFT(true, FftExponent, buffer);
                    // A new buffer, so that the spectrograph never reads one being filled.
                    frame = buffer;
                    buffer = new Complex[buffer.Length];
                    filled = 0;
                }
            }
        }
    }
}
