/*
 * Carries one XU reply made of an id, a driver status and at most 1024 data bytes, and renders it
 * as hex for logging.
 */
using System;

namespace RalroTia.SwdCamera.Models
{
   public class XuReply
   {
      private const int XuBufferSize = 1024;

      public ulong Id { get; private set; }
      public DriverStatus Status { get; private set; }
      public byte[] Data { get; private set; }

      public XuReply(ulong id, DriverStatus status, byte[]? data = null)
      {
         // Null data becomes an empty array, so Data is never null and ToString prints N/A for it.
         data ??= Array.Empty<byte>();
         if (data.Length > XuBufferSize)
            throw new ArgumentOutOfRangeException(nameof(data), $"XU data length {data.Length} is greater than the XU buffer size of {XuBufferSize} bytes.");

         Id = id;
         Status = status;
         Data = data;
      }

      public override string ToString()
      {
         var dataHex = Data.Length == 0 ? "N/A" : $"0x{Convert.ToHexString(Data)}";
         // Bytes 0x0A and 0xFF print as Data=0x0AFF, and Id prints as uppercase hex.
         return $"XuReply (Id=0x{Id:X}, Status={Status}, Data={dataHex})";
      }
   }
}
