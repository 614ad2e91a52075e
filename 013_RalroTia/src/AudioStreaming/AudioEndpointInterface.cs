/*
 * Holds one render endpoint's hardware support flags with its activated volume and meter
 * interfaces.
 */
using RalroTia.AudioStreaming.AudioPeakMeterTypes;

namespace RalroTia.AudioStreaming
{
    internal record AudioEndpointInterface(
        EndpointHardwareSupport HardwareSupportFlags,
        IAudioEndpointVolume EndpointVolume,
        IAudioMeterInformation MeterInformation);
}
