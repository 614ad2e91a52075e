/*
 * Maps each Genius framing and Director on/off toggle to the SDK FramingMode. Both off toggles map
 * to FramingOff, and any other toggle value throws NotImplementedException, so a newly added
 * toggle must get its own arm here.
 */
using RalroTia.Models;
using Obrotec.Sdk.Models;
using System;

namespace RalroTia.Extensions
{
    public static class CameraFeatureToggleExtension
    {
        public static FramingMode ToFramingValue(this CameraFeatureToggle featureToggle) =>
            featureToggle switch
            {
                CameraFeatureToggle.GeniusFramingOff => FramingMode.FramingOff,
                CameraFeatureToggle.GeniusFramingOn => FramingMode.GeniusFraming,
                CameraFeatureToggle.DirectorOff => FramingMode.FramingOff,
                CameraFeatureToggle.DirectorOn => FramingMode.DirectorMode,
                _ =>
                    throw new NotImplementedException($"{nameof(CameraFeatureToggle)}.{featureToggle} not supported."),
            };
    }
}
