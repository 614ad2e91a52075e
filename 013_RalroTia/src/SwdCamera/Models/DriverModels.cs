using System;

namespace RalroTia.SwdCamera.Models
{
   /// <summary>
   /// Result codes of the virtual camera driver calls.
   /// </summary>
   public enum DriverStatus
   {
      Success = 0,
      OK = Success,
      Error = 1,
      Timeout = 2,
      Aborted = 3,
      InvalidParameter = 4,
      NotImplemented = 5,
   }

   /// <summary>
   /// Stream state the webcam's client asked for.
   /// </summary>
   public enum StreamState
   {
      Stopped = 0,
      Started = 1,
   }

   public enum XuOperation
   {
      Get = 0,
      Set = 1,
   }

   /// <summary>
   /// Stream state change with the frame size the client asked for.
   /// </summary>
   public record StreamInfo(StreamState State, uint Width, uint Height);

   /// <summary>
   /// Extension Unit request received by the webcam; Data is empty for Get requests.
   /// </summary>
   public record DriverXu(Guid XuGuid, uint Property, XuOperation Operation, ulong Id, byte[] Data)
   {
      public override string ToString()
      {
         var dataHex = Data is null || Data.Length == 0 ? "N/A" : $"0x{Convert.ToHexString(Data)}";
         return $"DriverXu (Id=0x{Id:X}, Guid={XuGuid}, Property={Property}, Operation={Operation}, Data={dataHex})";
      }
   }
}
