/*
 * Defines two protobuf messages: ProductErrorEvent holds a product id, a device id and a list of
 * Error messages, and ProductEvent holds exactly one of seven event messages in the "event" oneof.
 * Each class reports its encoded length from CalculateSize, writes itself field by field with
 * WriteTo, and parses by looping over wire tags in MergeFrom(CodedInputStream), which the shared
 * Parser calls on a fresh instance. Tags the code does not recognize go into _unknownFields and
 * are written back out, so they survive a parse-and-write round trip. ProductEvent keeps its
 * selected message in one slot, event_, with eventCase_ recording which property may return it.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {
  #region Messages
  /// <summary>
  /// Message carrying a product id, a device id and any number of Error entries; ProductEvent
  /// carries it as the ProductErrorEvent case of its oneof.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ProductErrorEvent : pb::IMessage<ProductErrorEvent>
      {
    /// <summary>
    /// Shared parser whose factory gives it an empty instance to fill through
    /// MergeFrom(CodedInputStream).
    /// </summary>
    private static readonly pb::MessageParser<ProductErrorEvent> _parser = new pb::MessageParser<ProductErrorEvent>(() => new ProductErrorEvent());
    /// <summary>
    /// Stays null until an unrecognized tag is read or merged in, which is why WriteTo,
    /// CalculateSize and GetHashCode check it for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ProductErrorEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 6 picks this message from the message list held by ProductStateEventsReflection, so
      // it has to follow that list's order.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[6]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductErrorEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductErrorEvent(ProductErrorEvent other) : this() {
      productUuid_ = other.productUuid_;
      deviceUuid_ = other.deviceUuid_;
      errors_ = other.errors_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductErrorEvent Clone() {
      return new ProductErrorEvent(this);
    }

    /// <summary>Field number for the "product_uuid" field.</summary>
    public const int ProductUuidFieldNumber = 1;
    /// <summary>
    /// The empty string is the default and counts as unset: WriteTo and CalculateSize skip it, and
    /// MergeFrom does not copy it.
    /// </summary>
    private string productUuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        // Null is rejected here, so the Length checks in the other methods can never meet a null
        // string.
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "device_uuid" field.</summary>
    public const int DeviceUuidFieldNumber = 2;
    private string deviceUuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string DeviceUuid {
      get { return deviceUuid_; }
      set {
        deviceUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "errors" field.</summary>
    public const int ErrorsFieldNumber = 3;
    /// <summary>
    /// The codec reads and writes each element under tag 26, which is field 3 shifted left by three
    /// bits with wire type 2 (length-delimited): 3 &lt;&lt; 3 | 2 = 26.
    /// </summary>
    private static readonly pb::FieldCodec<global::Garlanix.Proto.Error> _repeated_errors_codec
        = pb::FieldCodec.ForMessage(26, global::Garlanix.Proto.Error.Parser);
    /// <summary>
    /// There is no setter and the field is readonly, so the list is never null and callers change
    /// it in place.
    /// </summary>
    private readonly pbc::RepeatedField<global::Garlanix.Proto.Error> errors_ = new pbc::RepeatedField<global::Garlanix.Proto.Error>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Garlanix.Proto.Error> Errors {
      get { return errors_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The "as" cast gives null for an object of another type, and the typed overload returns
      // false for null.
      return Equals(other as ProductErrorEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ProductErrorEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String != compares ordinally, character by character.
      if (ProductUuid != other.ProductUuid) return false;
      if (DeviceUuid != other.DeviceUuid) return false;
      // The lists are equal only when they have the same length and matching elements in the same
      // order.
      if(!errors_.Equals(other.errors_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Empty strings are skipped so that an unset field adds nothing to the hash. Because XOR
      // does not depend on order, the fields can be combined in any sequence.
      int hash = 1;
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      if (DeviceUuid.Length != 0) hash ^= DeviceUuid.GetHashCode();
      hash ^= errors_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Produces the JSON form of the message, which is what the DebuggerDisplay attribute shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Only non-empty strings go on the wire. Tag 10 is field 1 with wire type 2 (1 << 3 | 2);
      // tag 18 below is field 2 (2 << 3 | 2).
      if (ProductUuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      if (DeviceUuid.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(DeviceUuid);
      }
      // Each Error is written as its own tag 26, a length prefix and the message bytes; an empty
      // list writes nothing.
      errors_.WriteTo(output, _repeated_errors_codec);
      if (_unknownFields != null) {
        // Unknown fields are written after all known fields, so their position relative to known
        // fields may differ from the input.
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Each present string costs one tag byte plus its length varint plus its UTF-8 bytes; for
      // "abc" that is 1 + 1 + 3 = 5 bytes.
      int size = 0;
      if (ProductUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      if (DeviceUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceUuid);
      }
      // Adds the tag, length prefix and body size for every element in the list.
      size += errors_.CalculateSize(_repeated_errors_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ProductErrorEvent other) {
      // Merging from null does nothing.
      if (other == null) {
        return;
      }
      // A non-empty value overwrites and an empty one leaves the current value, so a merge can
      // never clear a string back to empty.
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      if (other.DeviceUuid.Length != 0) {
        DeviceUuid = other.DeviceUuid;
      }
      // The incoming list is appended, not replaced: 2 existing errors merged with 3 give 5.
      errors_.Add(other.errors_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, or at the end of the current nested message's
      // length limit, and that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not matched below, including a known field number sent with a different wire
            // type, is kept as an unknown field rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // When the same field appears twice, the later value overwrites the earlier one.
            ProductUuid = input.ReadString();
            break;
          }
          case 18: {
            DeviceUuid = input.ReadString();
            break;
          }
          case 26: {
            // Each occurrence of tag 26 appends the Error it carries to the list.
            errors_.AddEntriesFrom(input, _repeated_errors_codec);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Message that defines the overall product event. There can only be one event per message.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ProductEvent : pb::IMessage<ProductEvent>
      {
    /// <summary>
    /// Shared parser; the factory supplies an empty ProductEvent for MergeFrom(CodedInputStream) to
    /// fill.
    /// </summary>
    private static readonly pb::MessageParser<ProductEvent> _parser = new pb::MessageParser<ProductEvent>(() => new ProductEvent());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ProductEvent> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 7 picks this message from the reflection class's message list, directly after
      // ProductErrorEvent at index 6.
      get { return global::Garlanix.Proto.ProductStateEventsReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductEvent() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductEvent(ProductEvent other) : this() {
      // Only the selected case is cloned. Assigning through its property also sets eventCase_, and
      // when other has no case, both stay at None/null.
      switch (other.EventCase) {
        case EventOneofCase.ProductAvailableEvent:
          ProductAvailableEvent = other.ProductAvailableEvent.Clone();
          break;
        case EventOneofCase.ProductUnavailableEvent:
          ProductUnavailableEvent = other.ProductUnavailableEvent.Clone();
          break;
        case EventOneofCase.DeviceConnectedToProductEvent:
          DeviceConnectedToProductEvent = other.DeviceConnectedToProductEvent.Clone();
          break;
        case EventOneofCase.DeviceDisconnectedFromProductEvent:
          DeviceDisconnectedFromProductEvent = other.DeviceDisconnectedFromProductEvent.Clone();
          break;
        case EventOneofCase.ProductErrorEvent:
          ProductErrorEvent = other.ProductErrorEvent.Clone();
          break;
        case EventOneofCase.ProductConfigurationChangedEvent:
          ProductConfigurationChangedEvent = other.ProductConfigurationChangedEvent.Clone();
          break;
        case EventOneofCase.ProductStateChangedEvent:
          ProductStateChangedEvent = other.ProductStateChangedEvent.Clone();
          break;
      }

      // Unknown fields are copied regardless of which case is set.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductEvent Clone() {
      return new ProductEvent(this);
    }

    /// <summary>Field number for the "product_available_event" field.</summary>
    public const int ProductAvailableEventFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ProductAvailableEvent ProductAvailableEvent {
      // Returns null unless this case is the selected one, so reading a case that is not selected
      // never runs the cast on an object of another type.
      get { return eventCase_ == EventOneofCase.ProductAvailableEvent ? (global::Garlanix.Proto.ProductAvailableEvent) event_ : null; }
      set {
        // All seven cases share event_, so setting one replaces whatever case was there before.
        // For example, after setting ProductErrorEvent and then ProductStateChangedEvent, the
        // ProductErrorEvent getter returns null. Assigning null resets the case to None.
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.ProductAvailableEvent;
      }
    }

    /// <summary>Field number for the "product_unavailable_event" field.</summary>
    public const int ProductUnavailableEventFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ProductUnavailableEvent ProductUnavailableEvent {
      get { return eventCase_ == EventOneofCase.ProductUnavailableEvent ? (global::Garlanix.Proto.ProductUnavailableEvent) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.ProductUnavailableEvent;
      }
    }

    /// <summary>Field number for the "device_connected_to_product_event" field.</summary>
    public const int DeviceConnectedToProductEventFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.DeviceConnectedToProductEvent DeviceConnectedToProductEvent {
      get { return eventCase_ == EventOneofCase.DeviceConnectedToProductEvent ? (global::Garlanix.Proto.DeviceConnectedToProductEvent) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.DeviceConnectedToProductEvent;
      }
    }

    /// <summary>Field number for the "device_disconnected_from_product_event" field.</summary>
    public const int DeviceDisconnectedFromProductEventFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.DeviceDisconnectedFromProductEvent DeviceDisconnectedFromProductEvent {
      get { return eventCase_ == EventOneofCase.DeviceDisconnectedFromProductEvent ? (global::Garlanix.Proto.DeviceDisconnectedFromProductEvent) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.DeviceDisconnectedFromProductEvent;
      }
    }

    /// <summary>Field number for the "product_error_event" field.</summary>
    public const int ProductErrorEventFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ProductErrorEvent ProductErrorEvent {
      get { return eventCase_ == EventOneofCase.ProductErrorEvent ? (global::Garlanix.Proto.ProductErrorEvent) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.ProductErrorEvent;
      }
    }

    /// <summary>Field number for the "product_configuration_changed_event" field.</summary>
    public const int ProductConfigurationChangedEventFieldNumber = 7;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ProductConfigurationChangedEvent ProductConfigurationChangedEvent {
      get { return eventCase_ == EventOneofCase.ProductConfigurationChangedEvent ? (global::Garlanix.Proto.ProductConfigurationChangedEvent) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.ProductConfigurationChangedEvent;
      }
    }

    /// <summary>Field number for the "product_state_changed_event" field.</summary>
    public const int ProductStateChangedEventFieldNumber = 8;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ProductStateChangedEvent ProductStateChangedEvent {
      get { return eventCase_ == EventOneofCase.ProductStateChangedEvent ? (global::Garlanix.Proto.ProductStateChangedEvent) event_ : null; }
      set {
        event_ = value;
        eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.ProductStateChangedEvent;
      }
    }

    /// <summary>
    /// Holds the single selected message as an object; eventCase_ tells which type it is and which
    /// getter returns it.
    /// </summary>
    private object event_;
    /// <summary>Enum of possible cases for the "event" oneof.</summary>
    public enum EventOneofCase {
      /// <summary>
      /// Each value equals the field number of its case. No value 6 exists, so a field 6 on the
      /// wire (tag 50) falls to the default branch of the parse loop and is kept as an unknown
      /// field.
      /// </summary>
      None = 0,
      ProductAvailableEvent = 1,
      ProductUnavailableEvent = 2,
      DeviceConnectedToProductEvent = 3,
      DeviceDisconnectedFromProductEvent = 4,
      ProductErrorEvent = 5,
      ProductConfigurationChangedEvent = 7,
      ProductStateChangedEvent = 8,
    }
    /// <summary>
    /// Starts as None, so a new ProductEvent carries no event and writes no oneof field.
    /// </summary>
    private EventOneofCase eventCase_ = EventOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public EventOneofCase EventCase {
      get { return eventCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearEvent() {
      // Resets the case and the slot together, leaving every case getter returning null.
      eventCase_ = EventOneofCase.None;
      event_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ProductEvent);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ProductEvent other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Getters for cases that are not selected return null, and object.Equals(null, null) is
      // true, so in practice only the selected messages are compared.
      if (!object.Equals(ProductAvailableEvent, other.ProductAvailableEvent)) return false;
      if (!object.Equals(ProductUnavailableEvent, other.ProductUnavailableEvent)) return false;
      if (!object.Equals(DeviceConnectedToProductEvent, other.DeviceConnectedToProductEvent)) return false;
      if (!object.Equals(DeviceDisconnectedFromProductEvent, other.DeviceDisconnectedFromProductEvent)) return false;
      if (!object.Equals(ProductErrorEvent, other.ProductErrorEvent)) return false;
      if (!object.Equals(ProductConfigurationChangedEvent, other.ProductConfigurationChangedEvent)) return false;
      if (!object.Equals(ProductStateChangedEvent, other.ProductStateChangedEvent)) return false;
      if (EventCase != other.EventCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Only the selected case's message feeds the hash. XOR-ing in the case number on the next
      // step makes an empty ProductAvailableEvent (case 1) and an empty ProductUnavailableEvent
      // (case 2) hash differently.
      if (eventCase_ == EventOneofCase.ProductAvailableEvent) hash ^= ProductAvailableEvent.GetHashCode();
      if (eventCase_ == EventOneofCase.ProductUnavailableEvent) hash ^= ProductUnavailableEvent.GetHashCode();
      if (eventCase_ == EventOneofCase.DeviceConnectedToProductEvent) hash ^= DeviceConnectedToProductEvent.GetHashCode();
      if (eventCase_ == EventOneofCase.DeviceDisconnectedFromProductEvent) hash ^= DeviceDisconnectedFromProductEvent.GetHashCode();
      if (eventCase_ == EventOneofCase.ProductErrorEvent) hash ^= ProductErrorEvent.GetHashCode();
      if (eventCase_ == EventOneofCase.ProductConfigurationChangedEvent) hash ^= ProductConfigurationChangedEvent.GetHashCode();
      if (eventCase_ == EventOneofCase.ProductStateChangedEvent) hash ^= ProductStateChangedEvent.GetHashCode();
      hash ^= (int) eventCase_;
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
      // At most one branch runs, because eventCase_ holds a single value. The tags are field
      // number << 3 | 2: 10, 18, 26, 34, 42, 58 and 66 for fields 1, 2, 3, 4, 5, 7 and 8.
      if (eventCase_ == EventOneofCase.ProductAvailableEvent) {
        output.WriteRawTag(10);
        // WriteMessage writes a length prefix and then the body. An empty sub-message is still
        // written as its tag and a zero length, so the selected case survives a round trip.
        output.WriteMessage(ProductAvailableEvent);
      }
      if (eventCase_ == EventOneofCase.ProductUnavailableEvent) {
        output.WriteRawTag(18);
        output.WriteMessage(ProductUnavailableEvent);
      }
      if (eventCase_ == EventOneofCase.DeviceConnectedToProductEvent) {
        output.WriteRawTag(26);
        output.WriteMessage(DeviceConnectedToProductEvent);
      }
      if (eventCase_ == EventOneofCase.DeviceDisconnectedFromProductEvent) {
        output.WriteRawTag(34);
        output.WriteMessage(DeviceDisconnectedFromProductEvent);
      }
      if (eventCase_ == EventOneofCase.ProductErrorEvent) {
        output.WriteRawTag(42);
        output.WriteMessage(ProductErrorEvent);
      }
      if (eventCase_ == EventOneofCase.ProductConfigurationChangedEvent) {
        output.WriteRawTag(58);
        output.WriteMessage(ProductConfigurationChangedEvent);
      }
      if (eventCase_ == EventOneofCase.ProductStateChangedEvent) {
        output.WriteRawTag(66);
        output.WriteMessage(ProductStateChangedEvent);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // Each selected case costs one tag byte plus the length varint plus the body; an empty
      // sub-message therefore costs 1 + 1 = 2 bytes.
      if (eventCase_ == EventOneofCase.ProductAvailableEvent) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ProductAvailableEvent);
      }
      if (eventCase_ == EventOneofCase.ProductUnavailableEvent) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ProductUnavailableEvent);
      }
      if (eventCase_ == EventOneofCase.DeviceConnectedToProductEvent) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceConnectedToProductEvent);
      }
      if (eventCase_ == EventOneofCase.DeviceDisconnectedFromProductEvent) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceDisconnectedFromProductEvent);
      }
      if (eventCase_ == EventOneofCase.ProductErrorEvent) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ProductErrorEvent);
      }
      if (eventCase_ == EventOneofCase.ProductConfigurationChangedEvent) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ProductConfigurationChangedEvent);
      }
      if (eventCase_ == EventOneofCase.ProductStateChangedEvent) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ProductStateChangedEvent);
      }
      // Adds the encoded size of any fields kept from unrecognized tags.
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ProductEvent other) {
      // Merging from null does nothing.
      if (other == null) {
        return;
      }
      // When other has no case, nothing here changes. When both messages have the same case, the
      // fields of other's message are merged into the existing one. When the cases differ, other's
      // case replaces the current one.
      switch (other.EventCase) {
        case EventOneofCase.ProductAvailableEvent:
          // The getter returns null when a different case is selected, so a fresh instance is
          // created, and assigning it switches the case and drops the previous message.
          if (ProductAvailableEvent == null) {
            ProductAvailableEvent = new global::Garlanix.Proto.ProductAvailableEvent();
          }
          ProductAvailableEvent.MergeFrom(other.ProductAvailableEvent);
          break;
        case EventOneofCase.ProductUnavailableEvent:
          if (ProductUnavailableEvent == null) {
            ProductUnavailableEvent = new global::Garlanix.Proto.ProductUnavailableEvent();
          }
          ProductUnavailableEvent.MergeFrom(other.ProductUnavailableEvent);
          break;
        case EventOneofCase.DeviceConnectedToProductEvent:
          if (DeviceConnectedToProductEvent == null) {
            DeviceConnectedToProductEvent = new global::Garlanix.Proto.DeviceConnectedToProductEvent();
          }
          DeviceConnectedToProductEvent.MergeFrom(other.DeviceConnectedToProductEvent);
          break;
        case EventOneofCase.DeviceDisconnectedFromProductEvent:
          if (DeviceDisconnectedFromProductEvent == null) {
            DeviceDisconnectedFromProductEvent = new global::Garlanix.Proto.DeviceDisconnectedFromProductEvent();
          }
          DeviceDisconnectedFromProductEvent.MergeFrom(other.DeviceDisconnectedFromProductEvent);
          break;
        case EventOneofCase.ProductErrorEvent:
          if (ProductErrorEvent == null) {
            ProductErrorEvent = new global::Garlanix.Proto.ProductErrorEvent();
          }
          ProductErrorEvent.MergeFrom(other.ProductErrorEvent);
          break;
        case EventOneofCase.ProductConfigurationChangedEvent:
          if (ProductConfigurationChangedEvent == null) {
            ProductConfigurationChangedEvent = new global::Garlanix.Proto.ProductConfigurationChangedEvent();
          }
          ProductConfigurationChangedEvent.MergeFrom(other.ProductConfigurationChangedEvent);
          break;
        case EventOneofCase.ProductStateChangedEvent:
          if (ProductStateChangedEvent == null) {
            ProductStateChangedEvent = new global::Garlanix.Proto.ProductStateChangedEvent();
          }
          ProductStateChangedEvent.MergeFrom(other.ProductStateChangedEvent);
          break;
      }

      // Unknown fields from both messages are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Loops until ReadTag returns 0 at the end of the input or of the enclosing length limit.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Unrecognized tags, such as field 6 or a known field number sent with a different
            // wire type, are stored instead of failing the parse.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // When this case is already selected, its current content is merged into the new
            // builder first. Repeated occurrences of the same field on the wire therefore merge
            // rather than overwrite; a different selected case is simply replaced.
            global::Garlanix.Proto.ProductAvailableEvent subBuilder = new global::Garlanix.Proto.ProductAvailableEvent();
            if (eventCase_ == EventOneofCase.ProductAvailableEvent) {
              subBuilder.MergeFrom(ProductAvailableEvent);
            }
            // ReadMessage reads the length prefix and limits parsing of the sub-message to that
            // many bytes.
            input.ReadMessage(subBuilder);
            // Assigning through the property sets event_ and eventCase_ together, so the last
            // oneof field read decides the final case.
            ProductAvailableEvent = subBuilder;
            break;
          }
          case 18: {
            global::Garlanix.Proto.ProductUnavailableEvent subBuilder = new global::Garlanix.Proto.ProductUnavailableEvent();
            if (eventCase_ == EventOneofCase.ProductUnavailableEvent) {
              subBuilder.MergeFrom(ProductUnavailableEvent);
            }
            input.ReadMessage(subBuilder);
            ProductUnavailableEvent = subBuilder;
            break;
          }
          case 26: {
            global::Garlanix.Proto.DeviceConnectedToProductEvent subBuilder = new global::Garlanix.Proto.DeviceConnectedToProductEvent();
            if (eventCase_ == EventOneofCase.DeviceConnectedToProductEvent) {
              subBuilder.MergeFrom(DeviceConnectedToProductEvent);
            }
            input.ReadMessage(subBuilder);
            DeviceConnectedToProductEvent = subBuilder;
            break;
          }
          case 34: {
            // Same merge-then-read pattern for field 4 (tag 34): existing content is kept only
            // when this case is already selected.
            global::Garlanix.Proto.DeviceDisconnectedFromProductEvent subBuilder = new global::Garlanix.Proto.DeviceDisconnectedFromProductEvent();
            if (eventCase_ == EventOneofCase.DeviceDisconnectedFromProductEvent) {
              subBuilder.MergeFrom(DeviceDisconnectedFromProductEvent);
            }
            input.ReadMessage(subBuilder);
            DeviceDisconnectedFromProductEvent = subBuilder;
            break;
          }
          case 42: {
            // Field 5 (tag 42) holds a ProductErrorEvent, whose own MergeFrom appends Error
            // entries, so two occurrences of this field end with both sets of errors.
            global::Garlanix.Proto.ProductErrorEvent subBuilder = new global::Garlanix.Proto.ProductErrorEvent();
            if (eventCase_ == EventOneofCase.ProductErrorEvent) {
              subBuilder.MergeFrom(ProductErrorEvent);
            }
            input.ReadMessage(subBuilder);
            ProductErrorEvent = subBuilder;
            break;
          }
          case 58: {
            // Field 7 (tag 58) follows the same pattern; because field 6 has no case, tag 50 never
            // reaches this switch's named branches.
            global::Garlanix.Proto.ProductConfigurationChangedEvent subBuilder = new global::Garlanix.Proto.ProductConfigurationChangedEvent();
            if (eventCase_ == EventOneofCase.ProductConfigurationChangedEvent) {
              subBuilder.MergeFrom(ProductConfigurationChangedEvent);
            }
            input.ReadMessage(subBuilder);
            ProductConfigurationChangedEvent = subBuilder;
            break;
          }
          case 66: {
            // Field 8 (tag 66) is the highest case; after it is read, any earlier case read in the
            // same loop is gone.
            global::Garlanix.Proto.ProductStateChangedEvent subBuilder = new global::Garlanix.Proto.ProductStateChangedEvent();
            if (eventCase_ == EventOneofCase.ProductStateChangedEvent) {
              subBuilder.MergeFrom(ProductStateChangedEvent);
            }
            input.ReadMessage(subBuilder);
            ProductStateChangedEvent = subBuilder;
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
