/*
 * Builds a layer's brightness mask for one frame, choosing the renderer by the layer's ID.
 * Effect.Render clears the mask first, so each renderer draws onto an empty mask. The spectrograph
 * reads an FFT frame from AudioCapture. It maps a band of bins to keyboard columns and decibel
 * magnitudes to heights, then joins consecutive points with line segments. Its previous point and
 * its mouse light are static and shared between calls. FillAll lights every key up to row 6 and
 * all mouse lights at full strength.
 */
using System;
using NAudio.Dsp;

namespace TorveDor.MaskEffects
{
    public static class Effect
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            layer.ClearMask();
            // There is no default branch, so an unknown ID leaves the mask cleared.
            switch (layer.ID)
            {
                case "effectMaskFillAll":
                    FillAll.Render(ref layer);
                    break;
                case "effectMaskSpectro":
                    Spectrograph.Render(ref layer);
                    break;
                case "effectRandomLights":
                    RandomLights.Render(ref layer);
                    break;
                case "effectMaskSwipe":
                    Swipe.Render(ref layer);
                    break;
                case "effectMaskCpuUsage":
                    CpuUsage.Render(ref layer);
                    break;
                case "effectMaskReactive":
                    Reactive.Render(ref layer);
                    break;
            }
        }
    }

    public static class Spectrograph
    {
        /// <summary>
        /// One instance is kept for all calls and all spectrograph layers.
        /// </summary>
        private static EngineComponents.SpectroMouseLight mouseLight = new EngineComponents.SpectroMouseLight();
        private static EngineComponents.Coordinate thisCoord;
        private static EngineComponents.Coordinate lastCoord;

        public static void Render(ref EngineComponents.Layer layer)
        {
            // Null check
            Complex[] frame = EngineComponents.AudioCapture.GetFrame();
            // With no frame available, the method returns and the mask stays as Effect.Render
            // cleared it.
            if (frame == null) return;

            var lowestBin = FindLowestBin(EngineComponents.AudioCapture.AudioSampleRate, frame.Length, layer.SpectroSettings.FrequencyMin);
            var highestBin = FindHighestBin(EngineComponents.AudioCapture.AudioSampleRate, frame.Length, layer.SpectroSettings.FrequencyMax);
            var stepSize = layer.SpectroSettings.BinsPerPoint;

            // Reset on every frame so that the first segment is drawn from the origin.
            lastCoord = new EngineComponents.Coordinate(0, 0);

            // Bins are read in blocks of BinsPerPoint, and each block becomes one point whose
            // height is the average of its bins' heights. GetYPosLog receives the block's first
            // index i for every bin in the block, so all of them get the same frequency boost.
            for (int i = lowestBin; i < highestBin; i += stepSize)
            {
                // Calculate average power for this block
                double value = 0;
                for (int f = 0; f < stepSize; f++)
                    value += GetYPosLog(frame[i + f], EngineComponents.SelectedDevices.Keyboard.Width, i, lowestBin, highestBin, ref layer);

                // Add data
                AddResult(i, value/stepSize, lowestBin, highestBin, ref layer);
            }
            
            // Handle mouse light
            if (EngineComponents.AudioCapture.masterPeakValue > 0.001)
            {
                // The light is only given a new value while the peak is above 0.001.
                mouseLight.SetNew(EngineComponents.AudioCapture.masterPeakValue);
            }
            layer.Mouse.AddAll(mouseLight.GetLum(100));

            // Map colors to keyboard
            if (layer.SpectroSettings.UseFadeTime)
                layer.SpectroPixelsToMask();
        }

        /// <summary>
        /// The point's x comes from the bin index and its y from the averaged height. A segment is
        /// drawn from the previous point, which is then replaced.
        /// </summary>
        private static void AddResult(int index, double power, int lowestBin, int highestBin, ref EngineComponents.Layer layer)
        {
            // Get x pos
            int xPos = CalculateBinPos(index, lowestBin, highestBin, EngineComponents.SelectedDevices.Keyboard.Width - 1, ref layer);

            // Calculate points
            thisCoord = new EngineComponents.Coordinate(xPos, (int)power);

            // Draw line between points
            layer.AddSpectroSlope(lastCoord, thisCoord, 255);

            // Save point
            lastCoord = thisCoord;
        }

        private static int FindLowestBin(int inputFrequency, int sampleCount, int minFrequency)
        {
            // Find the first bin above our cutoff
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Bin i covers i * sampleRate / sampleCount Hz, in integer arithmetic. Example: at
                // 44100 Hz with 1024 samples, bin 2 is 86 Hz and bin 3 is 129 Hz, so a 100 Hz
                // minimum returns 3. Only the first half of the bins is searched.
                int hz = i * inputFrequency / sampleCount;
                if (hz >= minFrequency)
                    return i;
            }
            return 0;
        }

        private static int FindHighestBin(int inputFrequency, int sampleCount, int maxFrequency)
        {
            // Find the highest bin below our cutoff
            for (int i = sampleCount / 2; i > 0; i--)
            {
                int hz = i * inputFrequency / sampleCount;
                if (hz <= maxFrequency)
                    return i;
            }
            // Reached only when every bin from sampleCount / 2 down to 1 lies above the maximum.
            return sampleCount / 2;
        }

        private static int CalculateBinPos(int col, int first, int last, int maxWidth, ref EngineComponents.Layer layer)
        {
            // Get the position of this colum as a percentage
            double percent = ((double)col - first) / ((double)last - 1 - first);

            // Linear position unless the log setting is on
            if (!layer.SpectroSettings.LogarithmicFrequency)
              return (int) (percent*maxWidth);

            // Apply log scaling
            if (percent <= 0.01)
                return 0;
            if (percent >= 1)
                return maxWidth;

            // Log base 100 maps 0.01 to column 0 and 1 to full width. So 0.1 lands in the middle:
            // 1 + log100(0.1) = 0.5, which is column 10 when maxWidth is 20.
            return (int) ((1 + Math.Log(percent, 100))*maxWidth);

        }

        private static double GetYPosLog(Complex c, int maxWidth, int xPos, int lowestBin, int highestBin, ref EngineComponents.Layer layer)
        {
            // Apply log scaling to power
            double lfmag = 10 * Math.Log10(Math.Sqrt(c.X * c.X + c.Y * c.Y));

            // Clamp magnitude
            double lowerLimitLf = layer.SpectroSettings.DecibelsMin;
            double upperLimitLf = layer.SpectroSettings.DecibelsMax;

            // Apply frequency boost
            if (layer.SpectroSettings.UseFrequencyBoost)
            {
                double percent;
                if (layer.SpectroSettings.LogarithmicFrequency)
                    percent = Math.Log(xPos, maxWidth) / ((double)highestBin - lowestBin);
                else percent = xPos / ((double) highestBin - lowestBin);

                // The boost is added in decibels before clamping. It is scaled by xPos over the
                // width of the bin range.
                lfmag += percent*layer.SpectroSettings.FrequencyBoost;
            }

            if (lfmag < lowerLimitLf) lfmag = lowerLimitLf;
            if (lfmag > upperLimitLf) lfmag = upperLimitLf;
            
            // Normalises so that the decibel maximum maps to 0 and the minimum to 1. Multiplying
            // by 7 gives a height in rows. Example: with limits -90 and -30, a reading of -60 dB
            // gives 0.5, which becomes 3.5.
            double scaledmag = (lfmag - upperLimitLf) / (lowerLimitLf - upperLimitLf);

            // Apply power scaling
            if (layer.SpectroSettings.LogarithmicAmplitude)
            {
                // Zero is left alone because its log is negative infinity. Otherwise 0.5, for
                // example, becomes 1 + log100(0.5), about 0.85.
                if (scaledmag != 0)
                    scaledmag = 1 + Math.Log(scaledmag, 100);
            
            }
            return scaledmag * 7;
        }
    }

    public static class FillAll
    {
        public static void Render(ref EngineComponents.Layer layer)
        {
            // A full-strength square from column 0, row 0 to the last column and row 6, covering
            // seven rows.
            layer.AddSquare(new EngineComponents.Coordinate(0, 0),
                new EngineComponents.Coordinate(EngineComponents.SelectedDevices.Keyboard.Width - 1, 6), 255);
            layer.Mouse.AddAll(255);
        }
    }
}
