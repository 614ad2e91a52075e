/*
 * Defines two protobuf message classes. The first is a response holding a list of Error messages,
 * a product UUID string, a list of device UUID strings and two uint-to-uint maps. The second is a
 * request envelope whose oneof holds at most one of six request messages. In each class a static
 * MessageParser creates empty instances that MergeFrom(CodedInputStream) fills tag by tag, WriteTo
 * emits the set fields in field-number order, and CalculateSize must count exactly the bytes
 * WriteTo produces. Tags the class does not recognise are kept in _unknownFields and are copied,
 * merged, compared, hashed and written back, so a parse-then-write round trip keeps them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

  #region Messages
  public sealed partial class ForgetDeviceResponse : pb::IMessage<ForgetDeviceResponse> {
    /// <summary>
    /// Every parse starts from a fresh empty instance built by this lambda, so parsed messages do
    /// not share lists or maps with each other.
    /// </summary>
    private static readonly pb::MessageParser<ForgetDeviceResponse> _parser = new pb::MessageParser<ForgetDeviceResponse>(() => new ForgetDeviceResponse());
    /// <summary>
    /// This stays null until an unrecognised tag is read or merged in. WriteTo, CalculateSize and
    /// GetHashCode test for null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ForgetDeviceResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 11 selects the twelfth message type in the ProductStateRequestsReflection file
      // descriptor. Reflection and JSON formatting read field names from it, so the index has to
      // match this class's position in that descriptor.
      get { return global::Garlanix.Proto.ProductStateRequestsReflection.Descriptor.MessageTypes[11]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public const int ErrorsFieldNumber = 1;
    /// <summary>
    /// Tag 10 is (1 &lt;&lt; 3) | 2, which means field 1, length-delimited. Each Error is written
    /// as its own tagged, length-prefixed record.
    /// </summary>
    private static readonly pb::FieldCodec<global::Garlanix.Proto.Error> _repeated_errors_codec
        = pb::FieldCodec.ForMessage(10, global::Garlanix.Proto.Error.Parser);
    private readonly pbc::RepeatedField<global::Garlanix.Proto.Error> errors_ = new pbc::RepeatedField<global::Garlanix.Proto.Error>();

    public const int ProductUuidFieldNumber = 2;
    /// <summary>
    /// The empty string is the proto3 default and is not written to the wire. Null cannot be
    /// assigned through the setter, so the Length checks further down do not hit a null.
    /// </summary>
    private string productUuid_ = "";

    public const int DeviceUuidsFieldNumber = 3;
    /// <summary>
    /// Tag 26 is (3 &lt;&lt; 3) | 2. Strings cannot be packed, so each device UUID gets its own tag
    /// and length prefix.
    /// </summary>
    private static readonly pb::FieldCodec<string> _repeated_deviceUuids_codec
        = pb::FieldCodec.ForString(26);
    private readonly pbc::RepeatedField<string> deviceUuids_ = new pbc::RepeatedField<string>();

    public const int ExpectedDeviceCountFieldNumber = 4;
    /// <summary>
    /// Each map entry is encoded as a small nested message. The key is field 1 (tag 8 = (1 &lt;&lt;
    /// 3) | 0, varint) and the value is field 2 (tag 16 = (2 &lt;&lt; 3) | 0). Each entry is
    /// wrapped under tag 34 = (4 &lt;&lt; 3) | 2. For example, the entry 3 → 2 becomes the six
    /// bytes 34, 4, 8, 3, 16, 2.
    /// </summary>
    private static readonly pbc::MapField<uint, uint>.Codec _map_expectedDeviceCount_codec = new pbc::MapField<uint, uint>.Codec(pb::FieldCodec.ForUInt32(8), pb::FieldCodec.ForUInt32(16), 34);
    private readonly pbc::MapField<uint, uint> expectedDeviceCount_ = new pbc::MapField<uint, uint>();

    public const int ActualDeviceCountFieldNumber = 5;
    /// <summary>
    /// Uses the same key/value layout as the map above, but entries are wrapped under tag 42 = (5
    /// &lt;&lt; 3) | 2, that is, field 5.
    /// </summary>
    private static readonly pbc::MapField<uint, uint>.Codec _map_actualDeviceCount_codec = new pbc::MapField<uint, uint>.Codec(pb::FieldCodec.ForUInt32(8), pb::FieldCodec.ForUInt32(16), 42);
    private readonly pbc::MapField<uint, uint> actualDeviceCount_ = new pbc::MapField<uint, uint>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ForgetDeviceResponse() {
      // OnConstruction is a partial method. If no other part of the class implements it, this call
      // does nothing. Both constructors reach it, because the copy constructor chains to this().
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ForgetDeviceResponse(ForgetDeviceResponse other) : this() {
      errors_ = other.errors_.Clone();
      productUuid_ = other.productUuid_;
      deviceUuids_ = other.deviceUuids_.Clone();
      expectedDeviceCount_ = other.expectedDeviceCount_.Clone();
      actualDeviceCount_ = other.actualDeviceCount_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ForgetDeviceResponse Clone() {
      // Delegates to the copy constructor, so a clone has the same fields and unknown data as the
      // source but its own collections.
      return new ForgetDeviceResponse(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Garlanix.Proto.Error> Errors {
      // The property has only a getter. Callers edit the list in place and cannot replace it, so
      // the field stays non-null.
      get { return errors_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        // Assigning null throws from CheckNotNull. To clear the field, assign an empty string;
        // that value is then left out of WriteTo and CalculateSize.
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<string> DeviceUuids {
      get { return deviceUuids_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<uint, uint> ExpectedDeviceCount {
      get { return expectedDeviceCount_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::MapField<uint, uint> ActualDeviceCount {
      get { return actualDeviceCount_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The as cast turns null, or an object of any other type, into null, which the typed
      // overload then rejects.
      return Equals(other as ForgetDeviceResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ForgetDeviceResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Repeated fields compare element by element in order, so the same errors in a different
      // order make the messages unequal. The maps further down compare by key and value, not by
      // order.
      if(!errors_.Equals(other.errors_)) return false;
      if (ProductUuid != other.ProductUuid) return false;
      if(!deviceUuids_.Equals(other.deviceUuids_)) return false;
      if (!ExpectedDeviceCount.Equals(other.ExpectedDeviceCount)) return false;
      if (!ActualDeviceCount.Equals(other.ActualDeviceCount)) return false;
      // Unknown fields also take part, so two messages with identical known fields but different
      // unrecognised data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Combines the field hashes by XOR, starting from 1. It uses the same fields that Equals
      // compares, so equal messages give equal hashes. An empty ProductUuid is skipped, which
      // matches it being the default value.
      int hash = 1;
      hash ^= errors_.GetHashCode();
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      hash ^= deviceUuids_.GetHashCode();
      hash ^= ExpectedDeviceCount.GetHashCode();
      hash ^= ActualDeviceCount.GetHashCode();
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
      // Fields are written in ascending field-number order, 1 through 5, with unknown fields
      // appended last. Empty lists and maps write nothing.
      errors_.WriteTo(output, _repeated_errors_codec);
      // Proto3 leaves default values out. An empty ProductUuid emits no bytes, and a reader that
      // finds no tag 18 keeps its own default of "".
      if (ProductUuid.Length != 0) {
        // Tag 18 is (2 << 3) | 2, that is, field 2, length-delimited.
        output.WriteRawTag(18);
        output.WriteString(ProductUuid);
      }
      deviceUuids_.WriteTo(output, _repeated_deviceUuids_codec);
      expectedDeviceCount_.WriteTo(output, _map_expectedDeviceCount_codec);
      actualDeviceCount_.WriteTo(output, _map_actualDeviceCount_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // This must add up exactly the bytes WriteTo emits. Code that nests this message, for
      // example through ComputeMessageSize, uses the total as the length prefix, so any mismatch
      // corrupts the surrounding stream.
      int size = 0;
      size += errors_.CalculateSize(_repeated_errors_codec);
      if (ProductUuid.Length != 0) {
        // One byte for tag 18, plus ComputeStringSize, which counts the length varint and the
        // UTF-8 bytes. For example, "abc" gives 1 + 1 + 3 = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      size += deviceUuids_.CalculateSize(_repeated_deviceUuids_codec);
      size += expectedDeviceCount_.CalculateSize(_map_expectedDeviceCount_codec);
      size += actualDeviceCount_.CalculateSize(_map_actualDeviceCount_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ForgetDeviceResponse other) {
      // Merging a null message leaves this one unchanged instead of throwing.
      if (other == null) {
        return;
      }
      // List fields are appended to, not replaced. Merging a message that has two errors into one
      // that has one error leaves three errors.
      errors_.Add(other.errors_);
      // Following proto3 merge rules, only a non-empty source string overwrites. An empty
      // ProductUuid in the other message keeps this one's value.
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      deviceUuids_.Add(other.deviceUuids_);
      // The other message's map entries are added to this message's maps.
      expectedDeviceCount_.Add(other.expectedDeviceCount_);
      actualDeviceCount_.Add(other.actualDeviceCount_);
      // Combines both unknown-field sets into the value stored back here, so unrecognised data
      // from both sides is kept.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, or at the end of the length limit set for a
      // nested message, and that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default: {
            // Any tag not listed below is stored instead of dropped. This includes a known field
            // number arriving with an unexpected wire type, for example field 2 sent as varint tag
            // 16.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          }
          case 10: {
            // Each occurrence of tag 10 appends one Error, so errors spread across the stream
            // accumulate.
            errors_.AddEntriesFrom(input, _repeated_errors_codec);
            break;
          }
          case 18: {
            // The setter runs on every occurrence, so if tag 18 appears more than once, the last
            // value read is the one kept.
            ProductUuid = input.ReadString();
            break;
          }
          case 26: {
            // Each tag 26 appends one string, keeping the order of the wire.
            deviceUuids_.AddEntriesFrom(input, _repeated_deviceUuids_codec);
            break;
          }
          case 34: {
            // Each tag 34 carries one length-prefixed entry. AddEntriesFrom decodes its key and
            // value with the codec declared above.
            expectedDeviceCount_.AddEntriesFrom(input, _map_expectedDeviceCount_codec);
            break;
          }
          case 42: {
            // Tag 42 entries go into the second map; the layout is the same as for tag 34.
            actualDeviceCount_.AddEntriesFrom(input, _map_actualDeviceCount_codec);
            break;
          }
        }
      }
    }
  }
  public sealed partial class ProductRequest : pb::IMessage<ProductRequest> {
    /// <summary>
    /// As in the response class, each parse begins from a new empty instance.
    /// </summary>
    private static readonly pb::MessageParser<ProductRequest> _parser = new pb::MessageParser<ProductRequest>(() => new ProductRequest());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ProductRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 12 selects the thirteenth message type in the same file descriptor. Reflection and
      // JSON formatting depend on this index matching the class.
      get { return global::Garlanix.Proto.ProductStateRequestsReflection.Descriptor.MessageTypes[12]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// Stays null until an unrecognised tag is read or merged in. The methods below check for null
    /// before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductRequest() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductRequest(ProductRequest other) : this() {
      // Only the active oneof member is cloned and assigned, and the setter also sets the case. If
      // the source's case is None, nothing is assigned and the case keeps its None initializer.
      switch (other.RequestCase) {
        case RequestOneofCase.GetAllProductsRequest:
          GetAllProductsRequest = other.GetAllProductsRequest.Clone();
          break;
        case RequestOneofCase.GetProductByIdRequest:
          GetProductByIdRequest = other.GetProductByIdRequest.Clone();
          break;
        case RequestOneofCase.GetProductConfigurationRequest:
          GetProductConfigurationRequest = other.GetProductConfigurationRequest.Clone();
          break;
        case RequestOneofCase.SetProductConfigurationRequest:
          SetProductConfigurationRequest = other.SetProductConfigurationRequest.Clone();
          break;
        case RequestOneofCase.ClearProductConfigurationRequest:
          ClearProductConfigurationRequest = other.ClearProductConfigurationRequest.Clone();
          break;
        case RequestOneofCase.ForgetDeviceRequest:
          ForgetDeviceRequest = other.ForgetDeviceRequest.Clone();
          break;
      }

      // UnknownFieldSet.Clone is given the other message's set, which may be null, and the result
      // is stored here.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ProductRequest Clone() {
      return new ProductRequest(this);
    }

    /// <summary>Field number for the "GetAllProductsRequest" field.</summary>
    public const int GetAllProductsRequestFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.GetAllProductsRequest GetAllProductsRequest {
      // The getter returns null unless this member is the active one. The setter replaces
      // whichever member was active before, and assigning null resets the case to None. For
      // example, setting GetProductByIdRequest afterwards makes this property read null.
      get { return requestCase_ == RequestOneofCase.GetAllProductsRequest ? (global::Garlanix.Proto.GetAllProductsRequest) request_ : null; }
      set {
        request_ = value;
        requestCase_ = value == null ? RequestOneofCase.None : RequestOneofCase.GetAllProductsRequest;
      }
    }

    /// <summary>Field number for the "GetProductByIdRequest" field.</summary>
    public const int GetProductByIdRequestFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.GetProductByIdRequest GetProductByIdRequest {
      // Same pattern as the member above: null unless the case is GetProductByIdRequest, and
      // assigning this member switches the case.
      get { return requestCase_ == RequestOneofCase.GetProductByIdRequest ? (global::Garlanix.Proto.GetProductByIdRequest) request_ : null; }
      set {
        request_ = value;
        requestCase_ = value == null ? RequestOneofCase.None : RequestOneofCase.GetProductByIdRequest;
      }
    }

    /// <summary>Field number for the "GetProductConfigurationRequest" field.</summary>
    public const int GetProductConfigurationRequestFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.GetProductConfigurationRequest GetProductConfigurationRequest {
      // Returns the shared request_ object cast to this type only while the case matches.
      // Otherwise it returns null, so the cast cannot fail.
      get { return requestCase_ == RequestOneofCase.GetProductConfigurationRequest ? (global::Garlanix.Proto.GetProductConfigurationRequest) request_ : null; }
      set {
        request_ = value;
        requestCase_ = value == null ? RequestOneofCase.None : RequestOneofCase.GetProductConfigurationRequest;
      }
    }

    /// <summary>Field number for the "SetProductConfigurationRequest" field.</summary>
    public const int SetProductConfigurationRequestFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.SetProductConfigurationRequest SetProductConfigurationRequest {
      // Setting this member discards any other member that was stored in request_.
      get { return requestCase_ == RequestOneofCase.SetProductConfigurationRequest ? (global::Garlanix.Proto.SetProductConfigurationRequest) request_ : null; }
      set {
        request_ = value;
        requestCase_ = value == null ? RequestOneofCase.None : RequestOneofCase.SetProductConfigurationRequest;
      }
    }

    /// <summary>Field number for the "ClearProductConfigurationRequest" field.</summary>
    public const int ClearProductConfigurationRequestFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ClearProductConfigurationRequest ClearProductConfigurationRequest {
      // Assigning null here clears the whole oneof, not just this member.
      get { return requestCase_ == RequestOneofCase.ClearProductConfigurationRequest ? (global::Garlanix.Proto.ClearProductConfigurationRequest) request_ : null; }
      set {
        request_ = value;
        requestCase_ = value == null ? RequestOneofCase.None : RequestOneofCase.ClearProductConfigurationRequest;
      }
    }

    /// <summary>Field number for the "ForgetDeviceRequest" field.</summary>
    public const int ForgetDeviceRequestFieldNumber = 6;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ForgetDeviceRequest ForgetDeviceRequest {
      // The last of the six members follows the same rules. Its case value, 6, equals its field
      // number.
      get { return requestCase_ == RequestOneofCase.ForgetDeviceRequest ? (global::Garlanix.Proto.ForgetDeviceRequest) request_ : null; }
      set {
        request_ = value;
        requestCase_ = value == null ? RequestOneofCase.None : RequestOneofCase.ForgetDeviceRequest;
      }
    }

    /// <summary>
    /// Holds whichever member is active, typed as object. requestCase_ records its type so the
    /// getters know when a cast is valid. The setters and ClearRequest update both fields together,
    /// keeping them consistent.
    /// </summary>
    private object request_;
    /// <summary>Enum of possible cases for the "request" oneof.</summary>
    public enum RequestOneofCase {
      /// <summary>
      /// Each case value equals the matching field number. None, which is 0, means no member is
      /// set.
      /// </summary>
      None = 0,
      GetAllProductsRequest = 1,
      GetProductByIdRequest = 2,
      GetProductConfigurationRequest = 3,
      SetProductConfigurationRequest = 4,
      ClearProductConfigurationRequest = 5,
      ForgetDeviceRequest = 6,
    }
    /// <summary>
    /// Starts as None, so a new or empty message reports that no request member is present.
    /// </summary>
    private RequestOneofCase requestCase_ = RequestOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public RequestOneofCase RequestCase {
      get { return requestCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearRequest() {
      // Resets the case and drops the stored object together, so no getter returns the old member
      // afterwards.
      requestCase_ = RequestOneofCase.None;
      request_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ProductRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ProductRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // At most one getter per side returns non-null. Comparing all six pairs therefore works,
      // because object.Equals(null, null) is true for the inactive members.
      if (!object.Equals(GetAllProductsRequest, other.GetAllProductsRequest)) return false;
      if (!object.Equals(GetProductByIdRequest, other.GetProductByIdRequest)) return false;
      if (!object.Equals(GetProductConfigurationRequest, other.GetProductConfigurationRequest)) return false;
      if (!object.Equals(SetProductConfigurationRequest, other.SetProductConfigurationRequest)) return false;
      if (!object.Equals(ClearProductConfigurationRequest, other.ClearProductConfigurationRequest)) return false;
      if (!object.Equals(ForgetDeviceRequest, other.ForgetDeviceRequest)) return false;
      if (RequestCase != other.RequestCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (requestCase_ == RequestOneofCase.GetAllProductsRequest) hash ^= GetAllProductsRequest.GetHashCode();
      if (requestCase_ == RequestOneofCase.GetProductByIdRequest) hash ^= GetProductByIdRequest.GetHashCode();
      if (requestCase_ == RequestOneofCase.GetProductConfigurationRequest) hash ^= GetProductConfigurationRequest.GetHashCode();
      if (requestCase_ == RequestOneofCase.SetProductConfigurationRequest) hash ^= SetProductConfigurationRequest.GetHashCode();
      if (requestCase_ == RequestOneofCase.ClearProductConfigurationRequest) hash ^= ClearProductConfigurationRequest.GetHashCode();
      if (requestCase_ == RequestOneofCase.ForgetDeviceRequest) hash ^= ForgetDeviceRequest.GetHashCode();
      // The case number itself is mixed in, so empty members of different cases still produce
      // different hash inputs.
      hash ^= (int) requestCase_;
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
      // Only the active member is written. Its tag is (n << 3) | 2 for field n, giving 10, 18, 26,
      // 34, 42 and 50. An empty active member is still written: an empty GetAllProductsRequest
      // gives the bytes 10, 0. This lets the receiver see which case was chosen.
      if (requestCase_ == RequestOneofCase.GetAllProductsRequest) {
        output.WriteRawTag(10);
        output.WriteMessage(GetAllProductsRequest);
      }
      if (requestCase_ == RequestOneofCase.GetProductByIdRequest) {
        output.WriteRawTag(18);
        output.WriteMessage(GetProductByIdRequest);
      }
      if (requestCase_ == RequestOneofCase.GetProductConfigurationRequest) {
        output.WriteRawTag(26);
        output.WriteMessage(GetProductConfigurationRequest);
      }
      if (requestCase_ == RequestOneofCase.SetProductConfigurationRequest) {
        output.WriteRawTag(34);
        output.WriteMessage(SetProductConfigurationRequest);
      }
      if (requestCase_ == RequestOneofCase.ClearProductConfigurationRequest) {
        output.WriteRawTag(42);
        output.WriteMessage(ClearProductConfigurationRequest);
      }
      if (requestCase_ == RequestOneofCase.ForgetDeviceRequest) {
        output.WriteRawTag(50);
        output.WriteMessage(ForgetDeviceRequest);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (requestCase_ == RequestOneofCase.GetAllProductsRequest) {
        // One byte for the tag, plus ComputeMessageSize, which counts the nested message's length
        // varint and its content. For an empty member this is 1 + 1 = 2, which matches WriteTo.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(GetAllProductsRequest);
      }
      if (requestCase_ == RequestOneofCase.GetProductByIdRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(GetProductByIdRequest);
      }
      if (requestCase_ == RequestOneofCase.GetProductConfigurationRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(GetProductConfigurationRequest);
      }
      if (requestCase_ == RequestOneofCase.SetProductConfigurationRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SetProductConfigurationRequest);
      }
      if (requestCase_ == RequestOneofCase.ClearProductConfigurationRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ClearProductConfigurationRequest);
      }
      if (requestCase_ == RequestOneofCase.ForgetDeviceRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ForgetDeviceRequest);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ProductRequest other) {
      if (other == null) {
        return;
      }
      // If the other message's case matches this one, its member is merged into the existing
      // member. If the case differs, the getter here returns null, so a new instance is created
      // and assigned. That assignment switches this message's case and discards the old member.
      switch (other.RequestCase) {
        case RequestOneofCase.GetAllProductsRequest:
          if (GetAllProductsRequest == null) {
            GetAllProductsRequest = new global::Garlanix.Proto.GetAllProductsRequest();
          }
          GetAllProductsRequest.MergeFrom(other.GetAllProductsRequest);
          break;
        case RequestOneofCase.GetProductByIdRequest:
          if (GetProductByIdRequest == null) {
            GetProductByIdRequest = new global::Garlanix.Proto.GetProductByIdRequest();
          }
          GetProductByIdRequest.MergeFrom(other.GetProductByIdRequest);
          break;
        case RequestOneofCase.GetProductConfigurationRequest:
          if (GetProductConfigurationRequest == null) {
            GetProductConfigurationRequest = new global::Garlanix.Proto.GetProductConfigurationRequest();
          }
          GetProductConfigurationRequest.MergeFrom(other.GetProductConfigurationRequest);
          break;
        case RequestOneofCase.SetProductConfigurationRequest:
          if (SetProductConfigurationRequest == null) {
            SetProductConfigurationRequest = new global::Garlanix.Proto.SetProductConfigurationRequest();
          }
          SetProductConfigurationRequest.MergeFrom(other.SetProductConfigurationRequest);
          break;
        case RequestOneofCase.ClearProductConfigurationRequest:
          if (ClearProductConfigurationRequest == null) {
            ClearProductConfigurationRequest = new global::Garlanix.Proto.ClearProductConfigurationRequest();
          }
          ClearProductConfigurationRequest.MergeFrom(other.ClearProductConfigurationRequest);
          break;
        case RequestOneofCase.ForgetDeviceRequest:
          if (ForgetDeviceRequest == null) {
            ForgetDeviceRequest = new global::Garlanix.Proto.ForgetDeviceRequest();
          }
          ForgetDeviceRequest.MergeFrom(other.ForgetDeviceRequest);
          break;
      }

      // Unrecognised data from both messages is combined and kept.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Reads tags until ReadTag returns 0 at the end of the input or the end of the message
      // limit.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default: {
            // Unlisted tags, including a field number with an unexpected wire type, are stored for
            // WriteTo to emit again.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          }
          case 10: {
            // Builds a new member each time. If the same case is already active, the existing
            // content is merged in first, so repeated occurrences of tag 10 combine. If a
            // different member was active, it is replaced when subBuilder is assigned.
            global::Garlanix.Proto.GetAllProductsRequest subBuilder = new global::Garlanix.Proto.GetAllProductsRequest();
            if (requestCase_ == RequestOneofCase.GetAllProductsRequest) {
              subBuilder.MergeFrom(GetAllProductsRequest);
            }
            // ReadMessage reads the length prefix and limits parsing of subBuilder to that many
            // bytes before returning.
            input.ReadMessage(subBuilder);
            GetAllProductsRequest = subBuilder;
            break;
          }
          case 18: {
            // Same as tag 10: content from earlier occurrences is kept only if
            // GetProductByIdRequest is still the active case.
            global::Garlanix.Proto.GetProductByIdRequest subBuilder = new global::Garlanix.Proto.GetProductByIdRequest();
            if (requestCase_ == RequestOneofCase.GetProductByIdRequest) {
              subBuilder.MergeFrom(GetProductByIdRequest);
            }
            input.ReadMessage(subBuilder);
            GetProductByIdRequest = subBuilder;
            break;
          }
          case 26: {
            // When members alternate in one stream, the last tag read decides the final case. For
            // example, tags 10 then 26 leave GetProductConfigurationRequest active.
            global::Garlanix.Proto.GetProductConfigurationRequest subBuilder = new global::Garlanix.Proto.GetProductConfigurationRequest();
            if (requestCase_ == RequestOneofCase.GetProductConfigurationRequest) {
              subBuilder.MergeFrom(GetProductConfigurationRequest);
            }
            input.ReadMessage(subBuilder);
            GetProductConfigurationRequest = subBuilder;
            break;
          }
          case 34: {
            // Merges into an existing SetProductConfigurationRequest when that case is active,
            // then the assignment makes it the active member.
            global::Garlanix.Proto.SetProductConfigurationRequest subBuilder = new global::Garlanix.Proto.SetProductConfigurationRequest();
            if (requestCase_ == RequestOneofCase.SetProductConfigurationRequest) {
              subBuilder.MergeFrom(SetProductConfigurationRequest);
            }
            input.ReadMessage(subBuilder);
            SetProductConfigurationRequest = subBuilder;
            break;
          }
          case 42: {
            // Tag 42, field 5, follows the same merge-then-assign sequence as the other members.
            global::Garlanix.Proto.ClearProductConfigurationRequest subBuilder = new global::Garlanix.Proto.ClearProductConfigurationRequest();
            if (requestCase_ == RequestOneofCase.ClearProductConfigurationRequest) {
              subBuilder.MergeFrom(ClearProductConfigurationRequest);
            }
            input.ReadMessage(subBuilder);
            ClearProductConfigurationRequest = subBuilder;
            break;
          }
          case 50: {
            // Tag 50, field 6: after reading, the assignment sets request_ and the case to
            // ForgetDeviceRequest together.
            global::Garlanix.Proto.ForgetDeviceRequest subBuilder = new global::Garlanix.Proto.ForgetDeviceRequest();
            if (requestCase_ == RequestOneofCase.ForgetDeviceRequest) {
              subBuilder.MergeFrom(ForgetDeviceRequest);
            }
            input.ReadMessage(subBuilder);
            ForgetDeviceRequest = subBuilder;
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
