using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalroTia.AudioStreaming
{
    /// <summary>
    /// Render (speaker) endpoints of this host: default volume and mute, and peak levels.
    /// </summary>
    public interface IAudioEndpoint
    {
        double GetDefaultMasterVolume();
        bool GetDefaultMute();
        double GetDefaultPeakValue();
        int GetInterfaceCount();
        int GetInterfaceWithHwPeakMeterCount();
        Task<IList<double>> SamplePeakValue(int sampleRate, int sampleSize, CancellationToken ct = default);
    }
}
