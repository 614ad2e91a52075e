/*
 * Declares the Protocol Buffers reflection data for a set of product and device event messages,
 * together with two of those message classes. The static constructor of
 * ProductStateEventsReflection decodes the embedded serialized descriptor and links it to the
 * CommonReflection and ProductStateStructuresReflection descriptors. It also registers each CLR
 * message type with its parser and property names, in the same order as the descriptor's message
 * list. Each message class finds its own descriptor by an index into that list, so the indices,
 * the registration order and the descriptor must stay aligned. ProductStateChangedEvent carries a
 * product id and an enum connection state, and ProductAvailableEvent wraps one nested Product.
 * Both read, write, size, merge and compare the same way, skip default fields and keep unknown
 * fields for re-serialisation.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

  /// <summary>Holder for reflection information generated from product_state_events.proto</summary>
  public static class ProductStateEventsReflection {

    #region Descriptor
    /// <summary>File descriptor for product_state_events.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the descriptor built by the static constructor, which the runtime runs before any
      // static member of the class is first used.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once before first use; if decoding or building throws, the runtime reports a
    /// TypeInitializationException on that access and on every later one.
    /// </summary>
    static ProductStateEventsReflection() {
      // The concatenated pieces form one base64 text of serialized descriptor bytes, and any edit
      // breaks the message definitions built from it.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Chpwcm9kdWN0X3N0YXRlX2V2ZW50cy5wcm90bxIKbG9naS5wcm90bxoMY29t",
            "bW9uLnByb3RvGh5wcm9kdWN0X3N0YXRlX3N0cnVjdHVyZXMucHJvdG8iawoY",
            "UHJvZHVjdFN0YXRlQ2hhbmdlZEV2ZW50EhQKDHByb2R1Y3RfdXVpZBgBIAEo",
            "CRI5ChBjb25uZWN0aW9uX3N0YXRlGAIgASgOMh8ubG9naS5wcm90by5TeW5j",
            "Q29ubmVjdGlvblN0YXRlIj0KFVByb2R1Y3RBdmFpbGFibGVFdmVudBIkCgdw",
            "cm9kdWN0GAEgASgLMhMubG9naS5wcm90by5Qcm9kdWN0Ii8KF1Byb2R1Y3RV",
            "bmF2YWlsYWJsZUV2ZW50EhQKDHByb2R1Y3RfdXVpZBgBIAEoCSKNAQodRGV2",
            "aWNlQ29ubmVjdGVkVG9Qcm9kdWN0RXZlbnQSFAoMcHJvZHVjdF91dWlkGAEg",
            "ASgJEiMKB2RldmljZXMYAiADKAsyEi5sb2dpLnByb3RvLkRldmljZRIxChFk",
            "ZXZpY2VfY29ubmVjdGlvbhgDIAMoCzIWLmxvZ2kucHJvdG8uRGV2aWNlRWRn",
            "ZSKDAQoiRGV2aWNlRGlzY29ubmVjdGVkRnJvbVByb2R1Y3RFdmVudBIUCgxw",
            "cm9kdWN0X3V1aWQYASABKAkSFAoMZGV2aWNlX3V1aWRzGAIgAygJEjEKEWRl",
            "dmljZV9jb25uZWN0aW9uGAMgAygLMhYubG9naS5wcm90by5EZXZpY2VFZGdl",
            "IqUDCiBQcm9kdWN0Q29uZmlndXJhdGlvbkNoYW5nZWRFdmVudBIUCgxwcm9k",
            "dWN0X3V1aWQYASABKAkSZAoVZXhwZWN0ZWRfZGV2aWNlX2NvdW50GAIgAygL",
            "MkUubG9naS5wcm90by5Qcm9kdWN0Q29uZmlndXJhdGlvbkNoYW5nZWRFdmVu",
            "dC5FeHBlY3RlZERldmljZUNvdW50RW50cnkSYAoTYWN0dWFsX2RldmljZV9j",
            "b3VudBgDIAMoCzJDLmxvZ2kucHJvdG8uUHJvZHVjdENvbmZpZ3VyYXRpb25D",
            "aGFuZ2VkRXZlbnQuQWN0dWFsRGV2aWNlQ291bnRFbnRyeRItChFmb3Jnb3R0",
            "ZW5fZGV2aWNlcxgEIAMoCzISLmxvZ2kucHJvdG8uRGV2aWNlGjoKGEV4cGVj",
            "dGVkRGV2aWNlQ291bnRFbnRyeRILCgNrZXkYASABKA0SDQoFdmFsdWUYAiAB",
            "KA06AjgBGjgKFkFjdHVhbERldmljZUNvdW50RW50cnkSCwoDa2V5GAEgASgN",
            "Eg0KBXZhbHVlGAIgASgNOgI4ASJhChFQcm9kdWN0RXJyb3JFdmVudBIUCgxw",
            "cm9kdWN0X3V1aWQYASABKAkSEwoLZGV2aWNlX3V1aWQYAiABKAkSIQoGZXJy",
            "b3JzGAMgAygLMhEubG9naS5wcm90by5FcnJvciLJBAoMUHJvZHVjdEV2ZW50",
            "EkQKF3Byb2R1Y3RfYXZhaWxhYmxlX2V2ZW50GAEgASgLMiEubG9naS5wcm90",
            "by5Qcm9kdWN0QXZhaWxhYmxlRXZlbnRIABJIChlwcm9kdWN0X3VuYXZhaWxh",
            "YmxlX2V2ZW50GAIgASgLMiMubG9naS5wcm90by5Qcm9kdWN0VW5hdmFpbGFi",
            "bGVFdmVudEgAElYKIWRldmljZV9jb25uZWN0ZWRfdG9fcHJvZHVjdF9ldmVu",
            "dBgDIAEoCzIpLmxvZ2kucHJvdG8uRGV2aWNlQ29ubmVjdGVkVG9Qcm9kdWN0",
            "RXZlbnRIABJgCiZkZXZpY2VfZGlzY29ubmVjdGVkX2Zyb21fcHJvZHVjdF9l",
            "dmVudBgEIAEoCzIuLmxvZ2kucHJvdG8uRGV2aWNlRGlzY29ubmVjdGVkRnJv",
            "bVByb2R1Y3RFdmVudEgAEjwKE3Byb2R1Y3RfZXJyb3JfZXZlbnQYBSABKAsy",
            "HS5sb2dpLnByb3RvLlByb2R1Y3RFcnJvckV2ZW50SAASWwojcHJvZHVjdF9j",
            "b25maWd1cmF0aW9uX2NoYW5nZWRfZXZlbnQYByABKAsyLC5sb2dpLnByb3Rv",
            "LlByb2R1Y3RDb25maWd1cmF0aW9uQ2hhbmdlZEV2ZW50SAASSwobcHJvZHVj",
            "dF9zdGF0ZV9jaGFuZ2VkX2V2ZW50GAggASgLMiQubG9naS5wcm90by5Qcm9k",
            "dWN0U3RhdGVDaGFuZ2VkRXZlbnRIAEIHCgVldmVudEIlCiNjb20ubG9naXRl",
            "Y2gudmMuc3luYy5wcm90by5tZXNzYWdlc2IGcHJvdG8z"));
      // The dependency descriptors are passed so types they define can be resolved. Each following
      // entry gives, in descriptor order, a CLR type, its parser and its property names; the
      // ProductConfigurationChangedEvent entry also carries two null nested-type infos, and the
      // ProductEvent entry names one oneof, "Event".
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Garlanix.Proto.CommonReflection.Descriptor, global::Garlanix.Proto.ProductStateStructuresReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.ProductStateChangedEvent), global::Garlanix.Proto.ProductStateChangedEvent.Parser, new[]{ "ProductUuid", "ConnectionState" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.ProductAvailableEvent), global::Garlanix.Proto.ProductAvailableEvent.Parser, new[]{ "Product" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.ProductUnavailableEvent), global::Garlanix.Proto.ProductUnavailableEvent.Parser, new[]{ "ProductUuid" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.DeviceConnectedToProductEvent), global::Garlanix.Proto.DeviceConnectedToProductEvent.Parser, new[]{ "ProductUuid", "Devices", "DeviceConnection" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.DeviceDisconnectedFromProductEvent), global::Garlanix.Proto.DeviceDisconnectedFromProductEvent.Parser, new[]{ "ProductUuid", "DeviceUuids", "DeviceConnection" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.ProductConfigurationChangedEvent), global::Garlanix.Proto.ProductConfigurationChangedEvent.Parser, new[]{ "ProductUuid", "ExpectedDeviceCount", "ActualDeviceCount", "ForgottenDevices" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.ProductErrorEvent), global::Garlanix.Proto.ProductErrorEvent.Parser, new[]{ "ProductUuid", "DeviceUuid", "Errors" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.ProductEvent), global::Garlanix.Proto.ProductEvent.Parser, new[]{ "ProductAvailableEvent", "ProductUnavailableEvent", "DeviceConnectedToProductEvent", "DeviceDisconnectedFromProductEvent", "ProductErrorEvent", "ProductConfigurationChangedEvent", "ProductStateChangedEvent" }, new[]{ "Event" }, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// Event related to product state change.
  /// </summary>
  public sealed class ProductStateChangedEvent : pb::IMessage<ProductStateChangedEvent> {
    /// <summary>
    /// Exposes one shared parser whose factory creates an empty message for each parse.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ProductStateChangedEvent> Parser { get { return _parser; } }
    private static readonly pb::MessageParser<ProductStateChangedEvent> _parser = new pb::MessageParser<ProductStateChangedEvent>(() => new ProductStateChangedEvent());
    /// <summary>
    /// Stays null until a tag with no matching case is read.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 matches the first entry in the registration list of the static constructor above.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductStateChangedEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductStateChangedEvent(ProductStateChangedEvent other) : this() {
      // The string is immutable and the enum is a value type, so direct assignment copies both;
      // only unknown fields need Clone.
      productUuid_ = other.productUuid_;
      connectionState_ = other.connectionState_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductStateChangedEvent Clone() {
      return new ProductStateChangedEvent(this);
    }

    /// <summary>Field number for the "product_uuid" field.</summary>
    public const int ProductUuidFieldNumber = 1;
    /// <summary>
    /// An empty string rather than null, kept non-null by the setter's CheckNotNull.
    /// </summary>
    private string productUuid_ = "";
    /// <summary>
    /// Uuid of the product whose state has changed.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "connection_state" field.</summary>
    public const int ConnectionStateFieldNumber = 2;
    /// <summary>
    /// 0 is the enum's default value; with that value the field is not written, hashed or merged.
    /// </summary>
    private global::Garlanix.Proto.SyncConnectionState connectionState_ = 0;
    /// <summary>
    /// New product connection state.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.SyncConnectionState ConnectionState {
      get { return connectionState_; }
      set {
        connectionState_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ProductStateChangedEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ProductStateChangedEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ProductUuid != other.ProductUuid) return false;
      // Enum values are compared by their underlying number.
      if (ConnectionState != other.ConnectionState) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      // Hashing is skipped at the default value, matching the rule that default fields are treated
      // as absent.
      if (ConnectionState != 0) hash ^= ConnectionState.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ProductUuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      if (ConnectionState != 0) {
        // Tag 16 is (2 << 3) | 0, the varint wire type used for enums.
        output.WriteRawTag(16);
        // The cast writes the enum's numeric value, not its name.
        output.WriteEnum((int) ConnectionState);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (ProductUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      if (ConnectionState != 0) {
        // A negative enum number would be sign-extended and take 10 bytes as a varint; ordinary
        // small values take one.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ConnectionState);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ProductStateChangedEvent other) {
      // A null source leaves this message unchanged.
      if (other == null) {
        return;
      }
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      // A source whose state is still 0 leaves the current state in place, so merging cannot set
      // the state back to 0.
      if (other.ConnectionState != 0) {
        ConnectionState = other.ConnectionState;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            ProductUuid = input.ReadString();
            break;
          }
          case 16: {
            // Assigns the field directly; a number with no named enum member is kept as the cast
            // value rather than rejected.
            connectionState_ = (global::Garlanix.Proto.SyncConnectionState) input.ReadEnum();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Event related to product availability.
  /// </summary>
  public sealed class ProductAvailableEvent : pb::IMessage<ProductAvailableEvent> {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ProductAvailableEvent> Parser { get { return _parser; } }
    /// <summary>
    /// One shared parser, as in the other message classes.
    /// </summary>
    private static readonly pb::MessageParser<ProductAvailableEvent> _parser = new pb::MessageParser<ProductAvailableEvent>(() => new ProductAvailableEvent());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1, the second entry in the registration list.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductAvailableEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductAvailableEvent(ProductAvailableEvent other) : this() {
      // The nested Product is copied through its own Clone so the copy and the source do not share
      // it; null stays null.
      product_ = other.product_ != null ? other.product_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductAvailableEvent Clone() {
      return new ProductAvailableEvent(this);
    }

    /// <summary>Field number for the "product" field.</summary>
    public const int ProductFieldNumber = 1;
    /// <summary>
    /// Null means absent. The setter has no null check, so assigning null clears the field.
    /// </summary>
    private global::Garlanix.Proto.Product product_;
    /// <summary>
    /// Information about newly available product.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Product Product {
      get { return product_; }
      set {
        product_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ProductAvailableEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ProductAvailableEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals handles null on either side before it calls Product's own Equals.
      if (!object.Equals(Product, other.Product)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Presence is tested by null, not by the default value, so an empty but non-null Product
      // still changes the hash.
      if (product_ != null) hash ^= Product.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Any non-null Product is written, even an empty one, which still emits tag 10 and a zero
      // length.
      if (product_ != null) {
        output.WriteRawTag(10);
        // WriteMessage writes the nested message's length as a prefix, then its bytes.
        output.WriteMessage(Product);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (product_ != null) {
        // ComputeMessageSize includes that length prefix; an empty Product gives 1 byte of length,
        // plus the tag byte for 2 in total.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Product);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ProductAvailableEvent other) {
      if (other == null) {
        return;
      }
      // The nested message is merged field by field, not replaced, so fields set only on this
      // side's Product survive.
      if (other.product_ != null) {
        if (product_ == null) {
          // A target Product is created on demand so there is always an instance to merge into.
          product_ = new global::Garlanix.Proto.Product();
        }
        Product.MergeFrom(other.Product);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // If tag 10 appears more than once, each later occurrence merges into the same Product
            // instead of replacing it.
            if (product_ == null) {
              product_ = new global::Garlanix.Proto.Product();
            }
            // ReadMessage reads the length prefix and limits parsing of the nested Product to that
            // many bytes.
            input.ReadMessage(product_);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
