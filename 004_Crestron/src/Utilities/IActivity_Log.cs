/*
 * Declares two activity-log writers that return success flags; the client variant adds an overload
 * taking partationKey and region.
 */
using Crestron.Component.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    public interface IActivityLogClient
    {              
        Task<bool> Write(ActivityLog activityLog);
        Task<bool> Write(ActivityLog activityLog, string partationKey, string region);
        Task<bool> Write(List<ActivityLog> activityLog);
    }

    public interface IActivity_Log
    {
        Task<bool> Write(ActivityLog activityLog);
        Task<bool> Write(List<ActivityLog> activityLog);
    }
}
