/*
 * Accumulates statistics over batches of peak samples: total count, running maximum and mean since
 * Start, plus count and mean for the previous elapsed minute. Start or Reset must run before
 * Collect, which throws while the stopwatch is stopped, so Stop and Dispose also end collection.
 * Per-minute totals live in two slots chosen by the parity of elapsed minutes, one being filled
 * while the other keeps its earlier totals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RalroTia.AudioStreaming
{
    internal class AudioSamplerMetrics : IDisposable
    {
        readonly Stopwatch _stopwatch = new Stopwatch();

        int[] _prevMinuteSampleCount = new int[2];
        double[] _prevMinuteSampleSum = new double[2];

        double _sampleSum;

        int _thisMinuteSampleSlot;
        /// <summary>
        /// XOR with 1 flips between slot 0 and slot 1.
        /// </summary>
        int PrevMinuteSampleSlot { get => _thisMinuteSampleSlot ^ 1; }

        public int AllInterfaceCount { get; private set; }
        public int HwPeakMeterInterfaceCount { get; private set; }
        public TimeSpan Elapsed => _stopwatch.Elapsed;

        public int SampleCount { get; private set; }
        public double SampleMax { get; private set; }
        public double SampleMean => SampleCount > 0 ? _sampleSum / SampleCount : 0;

        public int PrevMinuteCount => _prevMinuteSampleCount[PrevMinuteSampleSlot];
        public double PrevMinuteMean => PrevMinuteCount > 0 ? _prevMinuteSampleSum[PrevMinuteSampleSlot] / PrevMinuteCount : 0;

        public void Start(int allInterfaceCount, int hwPeakMeterInterfaceCount)
        {
            // Reset zeroes the interface counts, so they must be assigned after it.
            Reset();

            AllInterfaceCount = allInterfaceCount;
            HwPeakMeterInterfaceCount = hwPeakMeterInterfaceCount;
        }

        public void Reset()
        {
            // Restart also starts the stopwatch, so Reset alone is enough for Collect to accept
            // samples.
            _stopwatch.Restart();

            AllInterfaceCount = 0;
            HwPeakMeterInterfaceCount = 0;
            SampleCount = 0;
            SampleMax = 0;

            _sampleSum = 0;

            _thisMinuteSampleSlot = 0;
            _prevMinuteSampleCount = new int[2];
            _prevMinuteSampleSum = new double[2];
        }

        public void Stop()
        {
            _stopwatch.Stop();
        }

        public void Collect(IList<double> samples)
        {
            if (!_stopwatch.IsRunning)
            {
                throw new InvalidOperationException("AudioSamplerMetrics not started.");
            }

            // Example: samples at 0:40 go to slot 0. At 1:05 Minutes is 1, which differs, so slot
            // 1 is cleared and filled, and PrevMinuteMean reads slot 0's first-minute totals.
            // Minutes wraps at 60, and the step from 59 to 0 still flips parity.
            if (_thisMinuteSampleSlot != _stopwatch.Elapsed.Minutes % 2)
            {
                SwapAndResetNewMinuteSampleSlot();
            }

            SampleCount += samples.Count;

            // An empty batch throws here, since Enumerable.Max has no result for an empty sequence
            // of doubles, after SampleCount has already been increased.
            var sampler_max = samples.AsEnumerable().Max();
            if (sampler_max > SampleMax)
            {
                SampleMax = sampler_max;
            }

            _sampleSum += samples.AsEnumerable().Sum();

            _prevMinuteSampleCount[_thisMinuteSampleSlot] += samples.Count;
            _prevMinuteSampleSum[_thisMinuteSampleSlot] += samples.AsEnumerable().Sum();
        }

        void SwapAndResetNewMinuteSampleSlot()
        {
            var swapped_this_minute = _thisMinuteSampleSlot ^ 1;

            // The new slot is cleared before it becomes current, so it holds only this minute's
            // samples.
            _prevMinuteSampleCount[swapped_this_minute] = 0;
            _prevMinuteSampleSum[swapped_this_minute] = 0;

            _thisMinuteSampleSlot = swapped_this_minute;
        }

        public void Dispose()
        {
            // Only stops the stopwatch; later Collect calls throw until Start or Reset runs.
            _stopwatch.Stop();
        }
    }
}
