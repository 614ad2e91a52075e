/*
 * Maps SDK status codes onto driver statuses. OK maps to OK, not supported to NotImplemented and
 * timeout to Timeout. Every other code, listed or not, becomes Error.
 */
using Obrotec.Sdk.Models;

namespace RalroTia.Extensions
{
  public static class StatusCodeExtension
  {
    public static SwdCamera.Models.DriverStatus ToDriverStatus(this StatusCode status)
    {
      return status switch
      {
        StatusCode.OK => SwdCamera.Models.DriverStatus.OK,
        StatusCode.FEATURE_NOT_SUPPORTED => SwdCamera.Models.DriverStatus.NotImplemented,
        StatusCode.TIMEOUT_ERROR => SwdCamera.Models.DriverStatus.Timeout,
        StatusCode.GENERIC_ERROR => SwdCamera.Models.DriverStatus.Error,
        StatusCode.ILLEGAL_ARGUMENT_ERROR => SwdCamera.Models.DriverStatus.Error,
        _ => SwdCamera.Models.DriverStatus.Error
      };
    }
  }
}
