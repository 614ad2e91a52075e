/*
 * Exception whose message appends the driver status and last Win32 error to the caller's text.
 */
using System;
using RalroTia.SwdCamera.Models;

namespace RalroTia.Exceptions
{
  public class SoftCameraException : Exception
  {
    public SoftCameraException(string message, DriverStatus status, int LastWin32Error)
      : base($"{message} Status: {status}. LastWin32Error: {LastWin32Error}")
    { }
  }
}
