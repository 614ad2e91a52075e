#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

  /// <summary>Holder for reflection information generated from common.proto</summary>
  public static partial class CommonReflection {

    #region Descriptor
    /// <summary>File descriptor for common.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The static constructor runs before the first access to this property, so the value is
      // already set when it is read.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static CommonReflection() {
      // These bytes are a serialized file descriptor; change them only together with the Error,
      // SyncConnectionState and SyncUpdateState types they describe.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cgxjb21tb24ucHJvdG8SCmxvZ2kucHJvdG8iYAoFRXJyb3ISEgoKZXJyb3Jf",
            "Y29kZRgBIAEoDRIVCg1lcnJvcl9tZXNzYWdlGAIgASgJEhUKDWVycm9yX2xv",
            "Z191cmkYAyABKAkSFQoNanNvbl9tZXRhZGF0YRgEIAEoCSrrAQoTU3luY0Nv",
            "bm5lY3Rpb25TdGF0ZRIhCh1TWU5DX0NPTk5FQ1RJT05fU1RBVEVfVU5LTk9X",
            "ThAAEiEKHVNZTkNfQ09OTkVDVElPTl9TVEFURV9PRkZMSU5FEAoSIAocU1lO",
            "Q19DT05ORUNUSU9OX1NUQVRFX09OTElORRALEiMKH1NZTkNfQ09OTkVDVElP",
            "Tl9TVEFURV9GT1JHT1RURU4QDBIgChxTWU5DX0NPTk5FQ1RJT05fU1RBVEVf",
            "SU5fVVNFEA0SJQohU1lOQ19DT05ORUNUSU9OX1NUQVRFX0VOVU1FUkFUSU5H",
            "EBQqrgIKD1N5bmNVcGRhdGVTdGF0ZRIdChlTWU5DX1VQREFURV9TVEFURV9V",
            "TktOT1dOEAASHQoZU1lOQ19VUERBVEVfU1RBVEVfQ1VSUkVOVBAKEh8KG1NZ",
            "TkNfVVBEQVRFX1NUQVRFX0FWQUlMQUJMRRALEh4KGlNZTkNfVVBEQVRFX1NU",
            "QVRFX1NUQVJUSU5HEA0SIQodU1lOQ19VUERBVEVfU1RBVEVfRE9XTkxPQURJ",
            "TkcQDhIbChdTWU5DX1VQREFURV9TVEFURV9SRUFEWRAPEh4KGlNZTkNfVVBE",
            "QVRFX1NUQVRFX1VQREFUSU5HEBASHwobU1lOQ19VUERBVEVfU1RBVEVfU0NI",
            "RURVTEVEEBESGwoXU1lOQ19VUERBVEVfU1RBVEVfRVJST1IQEkIlCiNjb20u",
            "bG9naXRlY2gudmMuc3luYy5wcm90by5tZXNzYWdlc2IGcHJvdG8z"));
      // The empty array means this file imports no other descriptors. The four names must match
      // properties on Error, because protobuf reflection finds the field accessors by these names.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Garlanix.Proto.SyncConnectionState), typeof(global::Garlanix.Proto.SyncUpdateState), }, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.Error), global::Garlanix.Proto.Error.Parser, new[]{ "ErrorCode", "ErrorMessage", "ErrorLogUri", "JsonMetadata" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
