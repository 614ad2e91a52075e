/*
 * Application Insights telemetry initializer that sets each telemetry item's cloud role name to
 * the service name passed to its constructor.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;

namespace ChangeFeedProcessorHost.Helpers
{
    public class ServiceNameInitializer : ITelemetryInitializer
    {
        private readonly string _serviceName;

        public ServiceNameInitializer(string serviceName)
        {
            _serviceName = serviceName;
        }

        public void Initialize(ITelemetry telemetry)
        {
            telemetry.Context.Cloud.RoleName = _serviceName;
        }
    }
}
