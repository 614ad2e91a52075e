/*
 * Defines four protocol buffer message types for product state events: a product becoming
 * unavailable, devices connecting to a product, devices disconnecting from it, and its
 * configuration changing. Each class pairs a static parser with a descriptor that is looked up by
 * position in ProductStateEventsReflection. Each also has a copy constructor behind Clone, value
 * equality, and serialization paths that must agree byte for byte. CalculateSize predicts the
 * encoded length, WriteTo emits fields in field-number order, and MergeFrom(CodedInputStream)
 * reads them back by wire tag. MergeFrom(other) combines two in-memory messages, replacing the
 * uuid only when the source has one and adding collection entries, while _unknownFields carries
 * unrecognised fields through a read-write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

  /// <summary>
  /// Carries only a product uuid; with an empty uuid and no retained unknown fields it encodes to
  /// zero bytes.
  /// </summary>
  public sealed class ProductUnavailableEvent : pb::IMessage<ProductUnavailableEvent>
  {
    /// <summary>
    /// Shared parser whose factory gives each parse a fresh empty instance, which
    /// MergeFrom(CodedInputStream) then fills.
    /// </summary>
    private static readonly pb::MessageParser<ProductUnavailableEvent> _parser = new pb::MessageParser<ProductUnavailableEvent>(() => new ProductUnavailableEvent());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<ProductUnavailableEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 must match this message's position among the reflection descriptor's message
      // types; a mismatch would make reflection and the diagnostic JSON in ToString describe the
      // wrong message.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Explicit interface implementation, so code holding only an IMessage reaches the same
      // static descriptor.
      get { return Descriptor; }
    }

    /// <summary>
    /// Null until the first unrecognised field is read or merged, which is why every method checks
    /// it for null before use.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Leaves every field at its default: an empty uuid and no unknown fields.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    public ProductUnavailableEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public ProductUnavailableEvent(ProductUnavailableEvent other) : this() {
      // Strings are immutable, so sharing the reference is enough; the unknown fields are cloned
      // so the copy gets its own set.
      productUuid_ = other.productUuid_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public ProductUnavailableEvent Clone() {
      // Clone goes through the copy constructor, so any field added to the class must also be
      // copied there or clones will silently lose it.
      return new ProductUnavailableEvent(this);
    }

    /// <summary>Field number for the "productUuid" field.</summary>
    public const int ProductUuidFieldNumber = 1;
    /// <summary>
    /// Starts as the proto3 default of an empty string, so the property never returns null and
    /// empty means absent on the wire.
    /// </summary>
    private string productUuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        // Assigning null throws ArgumentNullException; a caller clears the field by assigning an
        // empty string instead.
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      // An object of another type becomes null through the as cast and so compares unequal.
      return Equals(other as ProductUnavailableEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(ProductUnavailableEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Ordinal string comparison; retained unknown fields also take part, so two events with the
      // same uuid but different unknown data are unequal.
      if (ProductUuid != other.ProductUuid) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      // The empty default is skipped just as WriteTo skips it, and each part is XORed into the
      // seed of 1 so that equal messages hash alike.
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      // Renders the message as JSON for logging and debugging, driven by the descriptor.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ProductUuid.Length != 0) {
        // Tag 10 is field 1 with wire type 2, length-delimited: (1 << 3) | 2. An empty uuid is not
        // written at all, and a reader then sees the default.
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      if (_unknownFields != null) {
        // Retained unknown fields go out after the known ones, so a message that is parsed and
        // rewritten keeps them.
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (ProductUuid.Length != 0) {
        // One byte for the tag plus a varint length and the UTF-8 bytes; for "abc" that is 1 + 1 +
        // 3 = 5. This has to stay in step with WriteTo, because the library sizes buffers and
        // nested length prefixes from it.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(ProductUnavailableEvent other) {
      // A null source is ignored rather than throwing.
      if (other == null) {
        return;
      }
      // An empty source uuid counts as unset and leaves the current value in place.
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      // Unknown fields from both messages are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. A field that appears twice
      // is applied twice, so for the uuid the last value wins.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Any tag not handled below is stored rather than discarded so it can be written back
            // out. This includes field 1 arriving with a different wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // Reads the varint length and then that many UTF-8 bytes.
            ProductUuid = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Product connecting to deviecs
  /// </summary>
  public sealed class DeviceConnectedToProductEvent : pb::IMessage<DeviceConnectedToProductEvent>
  {
    /// <summary>
    /// Names a product, a list of Device messages and a list of DeviceEdge messages. Both lists
    /// start empty and are exposed through getter-only properties, so callers add or clear entries
    /// on the collections themselves.
    /// </summary>
    private static readonly pb::MessageParser<DeviceConnectedToProductEvent> _parser = new pb::MessageParser<DeviceConnectedToProductEvent>(() => new DeviceConnectedToProductEvent());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<DeviceConnectedToProductEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 3 in the reflection descriptor's message types; the four classes here use indices 2
      // to 5 in turn.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    public DeviceConnectedToProductEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public DeviceConnectedToProductEvent(DeviceConnectedToProductEvent other) : this() {
      productUuid_ = other.productUuid_;
      // RepeatedField.Clone also clones each message element, so edits to a copied Device do not
      // reach the original.
      devices_ = other.devices_.Clone();
      // Edges are deep-cloned the same way as devices.
      deviceConnection_ = other.deviceConnection_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public DeviceConnectedToProductEvent Clone() {
      return new DeviceConnectedToProductEvent(this);
    }

    /// <summary>Field number for the "productUuid" field.</summary>
    public const int ProductUuidFieldNumber = 1;
    private string productUuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "devices" field.</summary>
    public const int DevicesFieldNumber = 2;
    /// <summary>
    /// Tag 18 is field 2, length-delimited; each Device is written as its own tag, length and
    /// nested message bytes.
    /// </summary>
    private static readonly pb::FieldCodec<global::Garlanix.Proto.Device> _repeated_devices_codec
        = pb::FieldCodec.ForMessage(18, global::Garlanix.Proto.Device.Parser);
    private readonly pbc::RepeatedField<global::Garlanix.Proto.Device> devices_ = new pbc::RepeatedField<global::Garlanix.Proto.Device>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::RepeatedField<global::Garlanix.Proto.Device> Devices {
      get { return devices_; }
    }

    /// <summary>Field number for the "deviceConnection" field.</summary>
    public const int DeviceConnectionFieldNumber = 3;
    /// <summary>
    /// Tag 26 is field 3, length-delimited, with one record per DeviceEdge.
    /// </summary>
    private static readonly pb::FieldCodec<global::Garlanix.Proto.DeviceEdge> _repeated_deviceConnection_codec
        = pb::FieldCodec.ForMessage(26, global::Garlanix.Proto.DeviceEdge.Parser);
    private readonly pbc::RepeatedField<global::Garlanix.Proto.DeviceEdge> deviceConnection_ = new pbc::RepeatedField<global::Garlanix.Proto.DeviceEdge>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::RepeatedField<global::Garlanix.Proto.DeviceEdge> DeviceConnection {
      get { return deviceConnection_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      return Equals(other as DeviceConnectedToProductEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(DeviceConnectedToProductEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ProductUuid != other.ProductUuid) return false;
      // Repeated fields compare element by element in order, so the same devices in a different
      // order make two events unequal.
      if(!devices_.Equals(other.devices_)) return false;
      if(!deviceConnection_.Equals(other.deviceConnection_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      // Lists are hashed even when empty, which matches Equals comparing empty lists as equal.
      hash ^= devices_.GetHashCode();
      hash ^= deviceConnection_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ProductUuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      // Fields go out in number order: the uuid, then every device, then every edge.
      devices_.WriteTo(output, _repeated_devices_codec);
      deviceConnection_.WriteTo(output, _repeated_deviceConnection_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (ProductUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      // Sums tag, length prefix and body for every element; an empty list adds nothing.
      size += devices_.CalculateSize(_repeated_devices_codec);
      size += deviceConnection_.CalculateSize(_repeated_deviceConnection_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(DeviceConnectedToProductEvent other) {
      if (other == null) {
        return;
      }
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      // The other message's entries are appended after the existing ones, with no deduplication.
      devices_.Add(other.devices_);
      deviceConnection_.Add(other.deviceConnection_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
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
          case 18: {
            // Each tag-18 record adds one Device parsed from its nested bytes, so entries
            // accumulate in input order.
            devices_.AddEntriesFrom(input, _repeated_devices_codec);
            break;
          }
          case 26: {
            deviceConnection_.AddEntriesFrom(input, _repeated_deviceConnection_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Follows the connected event's layout but names the disconnected devices by uuid strings
  /// instead of full Device messages.
  /// </summary>
  public sealed class DeviceDisconnectedFromProductEvent : pb::IMessage<DeviceDisconnectedFromProductEvent>
  {
    private static readonly pb::MessageParser<DeviceDisconnectedFromProductEvent> _parser = new pb::MessageParser<DeviceDisconnectedFromProductEvent>(() => new DeviceDisconnectedFromProductEvent());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<DeviceDisconnectedFromProductEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 4 in the reflection descriptor's message types.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[4]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    public DeviceDisconnectedFromProductEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public DeviceDisconnectedFromProductEvent(DeviceDisconnectedFromProductEvent other) : this() {
      productUuid_ = other.productUuid_;
      // Copies the uuid list into a new collection; the strings themselves are shared because they
      // are immutable.
      deviceUuids_ = other.deviceUuids_.Clone();
      deviceConnection_ = other.deviceConnection_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public DeviceDisconnectedFromProductEvent Clone() {
      return new DeviceDisconnectedFromProductEvent(this);
    }

    /// <summary>Field number for the "productUuid" field.</summary>
    public const int ProductUuidFieldNumber = 1;
    private string productUuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "deviceUuids" field.</summary>
    public const int DeviceUuidsFieldNumber = 2;
    /// <summary>
    /// Also tag 18, because field numbers are per message; strings are length-delimited and never
    /// packed, so each uuid gets its own tag.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_deviceUuids_codec
        = pb::FieldCodec.ForString(18);
    private readonly pbc::RepeatedField<string> deviceUuids_ = new pbc::RepeatedField<string>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::RepeatedField<string> DeviceUuids {
      get { return deviceUuids_; }
    }

    /// <summary>Field number for the "deviceConnection" field.</summary>
    public const int DeviceConnectionFieldNumber = 3;
    private static readonly pb::FieldCodec<global::Garlanix.Proto.DeviceEdge> _repeated_deviceConnection_codec
        = pb::FieldCodec.ForMessage(26, global::Garlanix.Proto.DeviceEdge.Parser);
    private readonly pbc::RepeatedField<global::Garlanix.Proto.DeviceEdge> deviceConnection_ = new pbc::RepeatedField<global::Garlanix.Proto.DeviceEdge>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::RepeatedField<global::Garlanix.Proto.DeviceEdge> DeviceConnection {
      get { return deviceConnection_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      return Equals(other as DeviceDisconnectedFromProductEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(DeviceDisconnectedFromProductEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ProductUuid != other.ProductUuid) return false;
      // Order-sensitive comparison of the uuid lists.
      if(!deviceUuids_.Equals(other.deviceUuids_)) return false;
      if(!deviceConnection_.Equals(other.deviceConnection_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      hash ^= deviceUuids_.GetHashCode();
      hash ^= deviceConnection_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ProductUuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      // Writes one tag-18 record per uuid, empty strings included, and then the edges.
      deviceUuids_.WriteTo(output, _repeated_deviceUuids_codec);
      deviceConnection_.WriteTo(output, _repeated_deviceConnection_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (ProductUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      size += deviceUuids_.CalculateSize(_repeated_deviceUuids_codec);
      size += deviceConnection_.CalculateSize(_repeated_deviceConnection_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(DeviceDisconnectedFromProductEvent other) {
      if (other == null) {
        return;
      }
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      // Appends both lists, so a uuid already present is added a second time.
      deviceUuids_.Add(other.deviceUuids_);
      deviceConnection_.Add(other.deviceConnection_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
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
          case 18: {
            // Each tag-18 record reads one string and appends it.
            deviceUuids_.AddEntriesFrom(input, _repeated_deviceUuids_codec);
            break;
          }
          case 26: {
            deviceConnection_.AddEntriesFrom(input, _repeated_deviceConnection_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Holds a product uuid, two maps from unsigned key to unsigned value (one for expected and one
  /// for actual device counts), and a list of Device messages.
  /// </summary>
  public sealed class ProductConfigurationChangedEvent : pb::IMessage<ProductConfigurationChangedEvent>
  {
    private static readonly pb::MessageParser<ProductConfigurationChangedEvent> _parser = new pb::MessageParser<ProductConfigurationChangedEvent>(() => new ProductConfigurationChangedEvent());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<ProductConfigurationChangedEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 5, the last of the four descriptor indices used here.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[5]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    public ProductConfigurationChangedEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public ProductConfigurationChangedEvent(ProductConfigurationChangedEvent other) : this() {
      productUuid_ = other.productUuid_;
      // Map clones copy the entries; with uint keys and values there is nothing nested left to
      // clone.
      expectedDeviceCount_ = other.expectedDeviceCount_.Clone();
      actualDeviceCount_ = other.actualDeviceCount_.Clone();
      // Device elements are deep-cloned like the other repeated message fields.
      forgottenDevices_ = other.forgottenDevices_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public ProductConfigurationChangedEvent Clone() {
      return new ProductConfigurationChangedEvent(this);
    }

    /// <summary>Field number for the "productUuid" field.</summary>
    public const int ProductUuidFieldNumber = 1;
    private string productUuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "expectedDeviceCount" field.</summary>
    public const int ExpectedDeviceCountFieldNumber = 2;
    /// <summary>
    /// Each map entry travels as a nested message under tag 18, with its key under tag 8 (field 1,
    /// varint) and its value under tag 16 (field 2, varint). Key 3 with value 5 becomes 18, 4, 8,
    /// 3, 16, 5, which is six bytes.
    /// </summary>
    private static readonly pbc::MapField<uint, uint>.Codec _map_expectedDeviceCount_codec
        = new pbc::MapField<uint, uint>.Codec(pb::FieldCodec.ForUInt32(8), pb::FieldCodec.ForUInt32(16), 18);
    private readonly pbc::MapField<uint, uint> expectedDeviceCount_ = new pbc::MapField<uint, uint>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::MapField<uint, uint> ExpectedDeviceCount {
      get { return expectedDeviceCount_; }
    }

    /// <summary>Field number for the "actualDeviceCount" field.</summary>
    public const int ActualDeviceCountFieldNumber = 3;
    /// <summary>
    /// Same entry layout as the expected map, but under tag 26 for field 3.
    /// </summary>
    private static readonly pbc::MapField<uint, uint>.Codec _map_actualDeviceCount_codec
        = new pbc::MapField<uint, uint>.Codec(pb::FieldCodec.ForUInt32(8), pb::FieldCodec.ForUInt32(16), 26);
    private readonly pbc::MapField<uint, uint> actualDeviceCount_ = new pbc::MapField<uint, uint>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::MapField<uint, uint> ActualDeviceCount {
      get { return actualDeviceCount_; }
    }

    /// <summary>Field number for the "forgottenDevices" field.</summary>
    public const int ForgottenDevicesFieldNumber = 4;
    /// <summary>
    /// Tag 34 is field 4, length-delimited: (4 &lt;&lt; 3) | 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::Garlanix.Proto.Device> _repeated_forgottenDevices_codec
        = pb::FieldCodec.ForMessage(34, global::Garlanix.Proto.Device.Parser);
    private readonly pbc::RepeatedField<global::Garlanix.Proto.Device> forgottenDevices_ = new pbc::RepeatedField<global::Garlanix.Proto.Device>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pbc::RepeatedField<global::Garlanix.Proto.Device> ForgottenDevices {
      get { return forgottenDevices_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      return Equals(other as ProductConfigurationChangedEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(ProductConfigurationChangedEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ProductUuid != other.ProductUuid) return false;
      // Map equality compares key-value pairs, not the order in which entries were inserted.
      if (!ExpectedDeviceCount.Equals(other.ExpectedDeviceCount)) return false;
      if (!ActualDeviceCount.Equals(other.ActualDeviceCount)) return false;
      if(!forgottenDevices_.Equals(other.forgottenDevices_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      int hash = 1;
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      // Each map's hash is built from its entries, so equal maps hash alike.
      hash ^= ExpectedDeviceCount.GetHashCode();
      hash ^= ActualDeviceCount.GetHashCode();
      hash ^= forgottenDevices_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ProductUuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      // Each map entry becomes its own tag-18 or tag-26 record, followed by every Device under tag
      // 34.
      expectedDeviceCount_.WriteTo(output, _map_expectedDeviceCount_codec);
      actualDeviceCount_.WriteTo(output, _map_actualDeviceCount_codec);
      forgottenDevices_.WriteTo(output, _repeated_forgottenDevices_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (ProductUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      // For each entry this counts one tag byte, a length varint and the encoded key and value,
      // which is six bytes in the key 3, value 5 example.
      size += expectedDeviceCount_.CalculateSize(_map_expectedDeviceCount_codec);
      size += actualDeviceCount_.CalculateSize(_map_actualDeviceCount_codec);
      size += forgottenDevices_.CalculateSize(_repeated_forgottenDevices_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(ProductConfigurationChangedEvent other) {
      if (other == null) {
        return;
      }
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      // Adds the other message's entries to this map.
      expectedDeviceCount_.Add(other.expectedDeviceCount_);
      actualDeviceCount_.Add(other.actualDeviceCount_);
      forgottenDevices_.Add(other.forgottenDevices_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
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
          case 18: {
            // Each tag-18 record holds one key-value pair, which is parsed and stored in the
            // expected map.
            expectedDeviceCount_.AddEntriesFrom(input, _map_expectedDeviceCount_codec);
            break;
          }
          case 26: {
            // The same handling for the actual map under tag 26.
            actualDeviceCount_.AddEntriesFrom(input, _map_actualDeviceCount_codec);
            break;
          }
          case 34: {
            // Each tag-34 record appends one Device to the list.
            forgottenDevices_.AddEntriesFrom(input, _repeated_forgottenDevices_codec);
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
