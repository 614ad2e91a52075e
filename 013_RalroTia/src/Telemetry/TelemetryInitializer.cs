/*
 * Stamps every Application Insights telemetry item with a fixed role name, the host id as role
 * instance, the executing assembly's version, and OS and host hardware properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

using Obrotec.AppHostId;

namespace RalroTia.Telemetry;

/// <summary>
/// ApplicationInsights TelemetryInitializer: Implements common properties for all events.
/// </summary>
internal class TelemetryInitializer : ITelemetryInitializer
{
    public void Initialize(ITelemetry telemetry)
    {
        // A role name already equal to the fixed value means this item was stamped before, so it
        // is left unchanged.
        if (telemetry.Context.Cloud.RoleName == "obrotec-windriver")
        {
            return; // Avoid multiple initializations
        }

        telemetry.Context.Cloud.RoleName = "obrotec-windriver";
        telemetry.Context.Cloud.RoleInstance = HostIdResolver.GetHostId();
        telemetry.Context.Component.Version = GetAssemblyVersion() ?? "";

        if (telemetry is ISupportProperties pt)
        {
            // The indexer overwrites earlier values for these keys instead of throwing on
            // duplicates as Add would.
            IDictionary<String, String> properties = pt.Properties;

            // Common properties sent in ALL telemetry messages
            properties["osPlatform"] = Environment.OSVersion.Platform.ToString();
            properties["osVersion"] = Environment.OSVersion.Version.ToString();
            properties["hostManufacturer"] = HostInformation.GetManufacturer();
            properties["hostModel"] = HostInformation.GetModel();
        }
    }

    private static string? GetAssemblyVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version?.ToString();
    }
}
