// Stands in for the camera SDK's people detector (Huddly.Sdk.Detectors).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Huddly.Sdk.Detectors
{
    public enum DetectorMode
    {
        Unset = 0,
        PeopleCount = 1,
    }

    public class DetectorOptions
    {
        public DetectorMode Mode { get; set; } = DetectorMode.Unset;

        public static DetectorOptions DefaultFor(IDevice device) => new DetectorOptions();
    }

    public class Detection
    {
        public Detection(string label)
        {
            Label = label;
        }

        public string Label { get; }
    }

    public interface IDetector : IAsyncDisposable
    {
        IAsyncEnumerable<IReadOnlyList<Detection>> GetDetections(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Streams one batch of detections per frame interval from the camera's scene: the people in
    /// view, in turn, staying on the last scene until cancelled or disposed.
    /// </summary>
    internal class SceneDetector : IDetector
    {
        private readonly int[] mPeople;
        private readonly TimeSpan mInterval;
        private bool mDisposed;

        public SceneDetector(int[] people, TimeSpan interval)
        {
            mPeople = people.Length > 0 ? people : new[] { 0 };
            mInterval = interval;
        }

        public async IAsyncEnumerable<IReadOnlyList<Detection>> GetDetections([EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            for (int frame = 0; !mDisposed; frame++)
            {
                await Task.Delay(mInterval, cancellationToken);
                int people = mPeople[Math.Min(frame, mPeople.Length - 1)];
                yield return Enumerable.Range(0, people)
                    .SelectMany(_ => new[] { new Detection("person"), new Detection("head") })
                    .ToList();
            }
        }

        public ValueTask DisposeAsync()
        {
            mDisposed = true;
            return ValueTask.CompletedTask;
        }
    }
}
