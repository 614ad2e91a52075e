/*
 * Exception for a failed audio endpoint task, built either from a hex error code and inner
 * exception or from a message.
 */
using System;

namespace RalroTia.Exceptions
{
  public class AudioEndpointException : Exception
  {
    public AudioEndpointException(string taskName, int errorCode, Exception ex)
      : base($"{taskName} failed with code 0x{errorCode:X}. {ex.Message}", ex)
    { }

    public AudioEndpointException(string taskName, string message)
      : base(taskName + " failed. " + message)
    { }
  }
}
