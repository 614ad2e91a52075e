/*
 * Defines four protobuf message types for firmware work: a response describing the latest firmware
 * for a product, a request and response for updating all firmware, and a request to update one
 * product to a chosen package version. Each class pairs a static Parser and a Descriptor, looked
 * up by index in FirmwareRequestsReflection, with the usual IMessage members. WriteTo and
 * CalculateSize encode, the two MergeFrom overloads decode and combine, and Clone, Equals and
 * GetHashCode copy and compare. Scalar fields holding their default value (empty string, zero,
 * false) are never written, hashed or merged, so a default field and an absent one look the same.
 * Tags the class does not recognise are kept in _unknownFields when read and written back after
 * the known fields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

/// <summary>
/// Response message with six fields: an Error list (field 1), product UUID (2), package version
/// (3), published date (4), release notes URI (5) and a LatestDeviceFirmwareInfo list (6).
/// </summary>
public sealed class GetLatestFirmwareByProductIdResponse : pb::IMessage<GetLatestFirmwareByProductIdResponse> {
  /// <summary>
  /// Parser.ParseFrom uses this factory to build an empty instance and then fills it through
  /// MergeFrom(CodedInputStream).
  /// </summary>
  private static readonly pb::MessageParser<GetLatestFirmwareByProductIdResponse> _parser = new pb::MessageParser<GetLatestFirmwareByProductIdResponse>(() => new GetLatestFirmwareByProductIdResponse());
  /// <summary>
  /// Stays null until an unrecognised tag is read or merged in, so every use below checks for null
  /// first.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pb::MessageParser<GetLatestFirmwareByProductIdResponse> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pbr::MessageDescriptor Descriptor {
    // Returns entry 3 of the MessageTypes list; the index has to match this message's position in
    // that descriptor, or reflection and JSON formatting would use another message's schema.
    get { return global::Garlanix.Proto.FirmwareRequestsReflection.Descriptor.MessageTypes[3]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  public const int ErrorsFieldNumber = 1;
  /// <summary>
  /// The codec writes and expects tag 10, that is field 1 shifted left by three bits with wire type
  /// 2 (length-delimited): (1 &lt;&lt; 3) | 2 = 10. WriteTo, CalculateSize and MergeFrom all share
  /// it.
  /// </summary>
  private static readonly pb::FieldCodec<global::Garlanix.Proto.Error> _repeated_errors_codec
      = pb::FieldCodec.ForMessage(10, global::Garlanix.Proto.Error.Parser);
  /// <summary>
  /// The list is created once and is readonly, so callers change it in place through Errors and
  /// cannot swap it out; only the copy constructor assigns it again.
  /// </summary>
  private readonly pbc::RepeatedField<global::Garlanix.Proto.Error> errors_ = new pbc::RepeatedField<global::Garlanix.Proto.Error>();
  public const int ProductUuidFieldNumber = 2;
  /// <summary>
  /// Starts as "" rather than null, and the setter refuses null, so the Length checks in WriteTo,
  /// CalculateSize, GetHashCode and MergeFrom cannot throw.
  /// </summary>
  private string productUuid_ = "";
  public const int LatestFirmwarePackageVersionFieldNumber = 3;
  private string latestFirmwarePackageVersion_ = "";
  public const int LatestFirmwarePublishedDateFieldNumber = 4;
  /// <summary>
  /// Zero is the default, so a zero date is never sent and reads back as zero.
  /// </summary>
  private uint latestFirmwarePublishedDate_;
  public const int LatestFirmwareReleaseNotesUriFieldNumber = 5;
  private string latestFirmwareReleaseNotesUri_ = "";
  public const int LatestDeviceFirmwareVersionsFieldNumber = 6;
  /// <summary>
  /// Tag 50 is field 6 with wire type 2: (6 &lt;&lt; 3) | 2 = 50.
  /// </summary>
  private static readonly pb::FieldCodec<global::Garlanix.Proto.LatestDeviceFirmwareInfo> _repeated_latestDeviceFirmwareVersions_codec
      = pb::FieldCodec.ForMessage(50, global::Garlanix.Proto.LatestDeviceFirmwareInfo.Parser);
  private readonly pbc::RepeatedField<global::Garlanix.Proto.LatestDeviceFirmwareInfo> latestDeviceFirmwareVersions_ = new pbc::RepeatedField<global::Garlanix.Proto.LatestDeviceFirmwareInfo>();


  [global::System.Diagnostics.DebuggerNonUserCode]
  public GetLatestFirmwareByProductIdResponse() {
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public GetLatestFirmwareByProductIdResponse(GetLatestFirmwareByProductIdResponse other) : this() {
    errors_ = other.errors_.Clone();
    productUuid_ = other.productUuid_;
    latestFirmwarePackageVersion_ = other.latestFirmwarePackageVersion_;
    latestFirmwarePublishedDate_ = other.latestFirmwarePublishedDate_;
    latestFirmwareReleaseNotesUri_ = other.latestFirmwareReleaseNotesUri_;
    latestDeviceFirmwareVersions_ = other.latestDeviceFirmwareVersions_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public GetLatestFirmwareByProductIdResponse Clone() {
    return new GetLatestFirmwareByProductIdResponse(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public pbc::RepeatedField<global::Garlanix.Proto.Error> Errors {
    get { return errors_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public string ProductUuid {
    get { return productUuid_; }
    set {
      // ProtoPreconditions.CheckNotNull throws ArgumentNullException on null, which keeps the
      // never-null rule the Length checks depend on.
      productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public string LatestFirmwarePackageVersion {
    get { return latestFirmwarePackageVersion_; }
    set {
      latestFirmwarePackageVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public uint LatestFirmwarePublishedDate {
    get { return latestFirmwarePublishedDate_; }
    set {
      latestFirmwarePublishedDate_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public string LatestFirmwareReleaseNotesUri {
    get { return latestFirmwareReleaseNotesUri_; }
    set {
      latestFirmwareReleaseNotesUri_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public pbc::RepeatedField<global::Garlanix.Proto.LatestDeviceFirmwareInfo> LatestDeviceFirmwareVersions {
    get { return latestDeviceFirmwareVersions_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override bool Equals(object other) {
    // The "as" cast gives null for any other type, and the typed Equals returns false for null.
    return Equals(other as GetLatestFirmwareByProductIdResponse);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public bool Equals(GetLatestFirmwareByProductIdResponse other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // The repeated fields compare element by element in order, so two responses holding the same
    // errors in a different order are unequal.
    if(!errors_.Equals(other.errors_)) return false;
    if (ProductUuid != other.ProductUuid) return false;
    if (LatestFirmwarePackageVersion != other.LatestFirmwarePackageVersion) return false;
    if (LatestFirmwarePublishedDate != other.LatestFirmwarePublishedDate) return false;
    if (LatestFirmwareReleaseNotesUri != other.LatestFirmwareReleaseNotesUri) return false;
    if(!latestDeviceFirmwareVersions_.Equals(other.latestDeviceFirmwareVersions_)) return false;
    // Unknown fields count too: two messages with equal known fields but different unrecognised
    // data are not equal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override int GetHashCode() {
    // Starts at 1 and XORs in each part. Default scalars are skipped, the same rule WriteTo uses,
    // so messages that are equal under Equals get the same hash.
    int hash = 1;
    hash ^= errors_.GetHashCode();
    if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
    if (LatestFirmwarePackageVersion.Length != 0) hash ^= LatestFirmwarePackageVersion.GetHashCode();
    if (LatestFirmwarePublishedDate != 0) hash ^= LatestFirmwarePublishedDate.GetHashCode();
    if (LatestFirmwareReleaseNotesUri.Length != 0) hash ^= LatestFirmwareReleaseNotesUri.GetHashCode();
    hash ^= latestDeviceFirmwareVersions_.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override string ToString() {
    // Gives a JSON-style text of the fields for logs and debugging; it is not the wire encoding.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public void WriteTo(pb::CodedOutputStream output) {
    // Fields go out in field-number order. Each list element is written with its own tag 10 and a
    // length prefix, and an empty list writes nothing.
    errors_.WriteTo(output, _repeated_errors_codec);
    if (ProductUuid.Length != 0) {
      // Tag 18 is field 2 with wire type 2, followed by the string's UTF-8 length and bytes.
      output.WriteRawTag(18);
      output.WriteString(ProductUuid);
    }
    if (LatestFirmwarePackageVersion.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(LatestFirmwarePackageVersion);
    }
    if (LatestFirmwarePublishedDate != 0) {
      // Tag 32 is field 4 with wire type 0 (varint). For example, a date of 300 is written as 32,
      // then 0xAC 0x02, three bytes in all.
      output.WriteRawTag(32);
      output.WriteUInt32(LatestFirmwarePublishedDate);
    }
    if (LatestFirmwareReleaseNotesUri.Length != 0) {
      output.WriteRawTag(42);
      output.WriteString(LatestFirmwareReleaseNotesUri);
    }
    latestDeviceFirmwareVersions_.WriteTo(output, _repeated_latestDeviceFirmwareVersions_codec);
    // Unknown fields are written after the known ones, so data from a newer schema survives a read
    // followed by a write.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public int CalculateSize() {
    // Has to match WriteTo byte for byte. Each leading 1 is the tag byte, since field numbers
    // below 16 need only one byte. For example, a 36-character ASCII ProductUuid adds 1 + (1
    // length byte + 36) = 38.
    int size = 0;
    size += errors_.CalculateSize(_repeated_errors_codec);
    if (ProductUuid.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
    }
    if (LatestFirmwarePackageVersion.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(LatestFirmwarePackageVersion);
    }
    if (LatestFirmwarePublishedDate != 0) {
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(LatestFirmwarePublishedDate);
    }
    if (LatestFirmwareReleaseNotesUri.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(LatestFirmwareReleaseNotesUri);
    }
    size += latestDeviceFirmwareVersions_.CalculateSize(_repeated_latestDeviceFirmwareVersions_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public void MergeFrom(GetLatestFirmwareByProductIdResponse other) {
    // A null source is ignored and leaves this message unchanged.
    if (other == null) {
      return;
    }
    // Lists are appended rather than replaced, so merging the same source twice doubles its
    // entries.
    errors_.Add(other.errors_);
    // Only non-empty values overwrite, so a merge can never clear a field already set back to "".
    if (other.ProductUuid.Length != 0) {
      ProductUuid = other.ProductUuid;
    }
    if (other.LatestFirmwarePackageVersion.Length != 0) {
      LatestFirmwarePackageVersion = other.LatestFirmwarePackageVersion;
    }
    if (other.LatestFirmwarePublishedDate != 0) {
      LatestFirmwarePublishedDate = other.LatestFirmwarePublishedDate;
    }
    if (other.LatestFirmwareReleaseNotesUri.Length != 0) {
      LatestFirmwareReleaseNotesUri = other.LatestFirmwareReleaseNotesUri;
    }
    latestDeviceFirmwareVersions_.Add(other.latestDeviceFirmwareVersions_);
    // Unknown fields from both sides are combined instead of one set replacing the other.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop; a scalar seen twice keeps
    // its last value.
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // The switch matches whole tags, so a known field number sent with another wire type,
          // for example field 4 as tag 34, lands here and is kept as an unknown field.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 10: {
          // Each tag 10 read adds one Error, so errors spread across the stream accumulate in the
          // order they arrive.
          errors_.AddEntriesFrom(input, _repeated_errors_codec);
          break;
        }
        case 18: {
          ProductUuid = input.ReadString();
          break;
        }
        case 26: {
          LatestFirmwarePackageVersion = input.ReadString();
          break;
        }
        case 32: {
          // Any varint is read into a uint; field 4 sent with another wire type goes to the
          // default branch instead.
          LatestFirmwarePublishedDate = input.ReadUInt32();
          break;
        }
        case 42: {
          LatestFirmwareReleaseNotesUri = input.ReadString();
          break;
        }
        case 50: {
          latestDeviceFirmwareVersions_.AddEntriesFrom(input, _repeated_latestDeviceFirmwareVersions_codec);
          break;
        }
      }
    }
  }
}

/// <summary>
/// Request message holding a single bool field, Reserved, numbered 1.
/// </summary>
public sealed class UpdateAllFirmwareRequest : pb::IMessage<UpdateAllFirmwareRequest> {
  private static readonly pb::MessageParser<UpdateAllFirmwareRequest> _parser = new pb::MessageParser<UpdateAllFirmwareRequest>(() => new UpdateAllFirmwareRequest());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pb::MessageParser<UpdateAllFirmwareRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::Garlanix.Proto.FirmwareRequestsReflection.Descriptor.MessageTypes[4]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  /// <summary>
  /// For some reason we aren't allowed to have completely empty/messages so we need this
  /// </summary>
  public const int ReservedFieldNumber = 1;
  /// <summary>
  /// Defaults to false, and false is never put on the wire.
  /// </summary>
  private bool reserved_;


  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateAllFirmwareRequest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateAllFirmwareRequest(UpdateAllFirmwareRequest other) : this() {
    // Only a bool and the unknown fields are copied, so the copy shares no mutable state with the
    // original.
    reserved_ = other.reserved_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateAllFirmwareRequest Clone() {
    return new UpdateAllFirmwareRequest(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public bool Reserved {
    get { return reserved_; }
    set {
      reserved_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override bool Equals(object other) {
    return Equals(other as UpdateAllFirmwareRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public bool Equals(UpdateAllFirmwareRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Reserved != other.Reserved) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override int GetHashCode() {
    int hash = 1;
    // False is skipped, so a default request hashes to 1 unless it has unknown fields.
    if (Reserved != false) hash ^= Reserved.GetHashCode();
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
    // Tag 8 is field 1 with wire type 0: (1 << 3) | 0 = 8. With Reserved false and no unknown
    // fields, the request encodes to zero bytes.
    if (Reserved != false) {
      output.WriteRawTag(8);
      output.WriteBool(Reserved);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public int CalculateSize() {
    int size = 0;
    if (Reserved != false) {
      // One tag byte plus one byte for the bool value, the only case written.
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public void MergeFrom(UpdateAllFirmwareRequest other) {
    if (other == null) {
      return;
    }
    // A merge can only set Reserved to true; a false source never turns a true value back to
    // false.
    if (other.Reserved != false) {
      Reserved = other.Reserved;
    }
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
        case 8: {
          // Reads the bool value sent under tag 8.
          Reserved = input.ReadBool();
          break;
        }
      }
    }
  }
}

/// <summary>
/// Response message carrying two lists: Error entries (field 1) and FirmwareUpdateProgress entries
/// (field 2).
/// </summary>
public sealed class UpdateAllFirmwareResponse : pb::IMessage<UpdateAllFirmwareResponse> {
  private static readonly pb::MessageParser<UpdateAllFirmwareResponse> _parser = new pb::MessageParser<UpdateAllFirmwareResponse>(() => new UpdateAllFirmwareResponse());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pb::MessageParser<UpdateAllFirmwareResponse> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::Garlanix.Proto.FirmwareRequestsReflection.Descriptor.MessageTypes[5]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  public const int ErrorsFieldNumber = 1;
  private static readonly pb::FieldCodec<global::Garlanix.Proto.Error> _repeated_errors_codec
      = pb::FieldCodec.ForMessage(10, global::Garlanix.Proto.Error.Parser);
  private readonly pbc::RepeatedField<global::Garlanix.Proto.Error> errors_ = new pbc::RepeatedField<global::Garlanix.Proto.Error>();
  public const int UpdatesFieldNumber = 2;
  /// <summary>
  /// Tag 18 is field 2 with wire type 2, one length-delimited record per update.
  /// </summary>
  private static readonly pb::FieldCodec<global::Garlanix.Proto.FirmwareUpdateProgress> _repeated_updates_codec
      = pb::FieldCodec.ForMessage(18, global::Garlanix.Proto.FirmwareUpdateProgress.Parser);
  private readonly pbc::RepeatedField<global::Garlanix.Proto.FirmwareUpdateProgress> updates_ = new pbc::RepeatedField<global::Garlanix.Proto.FirmwareUpdateProgress>();


  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateAllFirmwareResponse() {
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateAllFirmwareResponse(UpdateAllFirmwareResponse other) : this() {
    // Both lists are cloned so that list edits on either object stay apart.
    errors_ = other.errors_.Clone();
    updates_ = other.updates_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateAllFirmwareResponse Clone() {
    return new UpdateAllFirmwareResponse(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public pbc::RepeatedField<global::Garlanix.Proto.Error> Errors {
    get { return errors_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public pbc::RepeatedField<global::Garlanix.Proto.FirmwareUpdateProgress> Updates {
    get { return updates_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override bool Equals(object other) {
    return Equals(other as UpdateAllFirmwareResponse);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public bool Equals(UpdateAllFirmwareResponse other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Errors and updates must match in count, order and contents.
    if(!errors_.Equals(other.errors_)) return false;
    if(!updates_.Equals(other.updates_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override int GetHashCode() {
    int hash = 1;
    hash ^= errors_.GetHashCode();
    hash ^= updates_.GetHashCode();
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
    // Errors are written before updates. Empty lists add no bytes, so an empty response encodes to
    // nothing beyond any unknown fields.
    errors_.WriteTo(output, _repeated_errors_codec);
    updates_.WriteTo(output, _repeated_updates_codec);
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public int CalculateSize() {
    int size = 0;
    size += errors_.CalculateSize(_repeated_errors_codec);
    size += updates_.CalculateSize(_repeated_updates_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public void MergeFrom(UpdateAllFirmwareResponse other) {
    if (other == null) {
      return;
    }
    // Merging appends both lists, which suits gathering updates from several responses into one.
    errors_.Add(other.errors_);
    updates_.Add(other.updates_);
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
          // Every tag 10 adds one Error, and every tag 18 below adds one progress entry.
          errors_.AddEntriesFrom(input, _repeated_errors_codec);
          break;
        }
        case 18: {
          updates_.AddEntriesFrom(input, _repeated_updates_codec);
          break;
        }
      }
    }
  }
}

/// <summary>
/// Request message naming a product UUID (field 1) and the firmware package version to install
/// (field 2).
/// </summary>
public sealed class UpdateFirmwareByProductIdRequest : pb::IMessage<UpdateFirmwareByProductIdRequest> {
  private static readonly pb::MessageParser<UpdateFirmwareByProductIdRequest> _parser = new pb::MessageParser<UpdateFirmwareByProductIdRequest>(() => new UpdateFirmwareByProductIdRequest());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pb::MessageParser<UpdateFirmwareByProductIdRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public static pbr::MessageDescriptor Descriptor {
    // Entry 6 of the same MessageTypes list, following the two messages above.
    get { return global::Garlanix.Proto.FirmwareRequestsReflection.Descriptor.MessageTypes[6]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  public const int ProductUuidFieldNumber = 1;
  /// <summary>
  /// Both strings start as "" and their setters refuse null, which keeps the Length checks below
  /// from throwing.
  /// </summary>
  private string productUuid_ = "";
  public const int FirmwarePackageVersionFieldNumber = 2;
  private string firmwarePackageVersion_ = "";


  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateFirmwareByProductIdRequest() {
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateFirmwareByProductIdRequest(UpdateFirmwareByProductIdRequest other) : this() {
    productUuid_ = other.productUuid_;
    firmwarePackageVersion_ = other.firmwarePackageVersion_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public UpdateFirmwareByProductIdRequest Clone() {
    return new UpdateFirmwareByProductIdRequest(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public string ProductUuid {
    get { return productUuid_; }
    set {
      productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public string FirmwarePackageVersion {
    get { return firmwarePackageVersion_; }
    set {
      firmwarePackageVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override bool Equals(object other) {
    return Equals(other as UpdateFirmwareByProductIdRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public bool Equals(UpdateFirmwareByProductIdRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // C# string != compares by ordinal content, so values that differ only in letter case count as
    // different.
    if (ProductUuid != other.ProductUuid) return false;
    if (FirmwarePackageVersion != other.FirmwarePackageVersion) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public override int GetHashCode() {
    int hash = 1;
    if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
    if (FirmwarePackageVersion.Length != 0) hash ^= FirmwarePackageVersion.GetHashCode();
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
      // Tag 10 here is field 1, a length-delimited string; tags are per message, so the same
      // number means errors in the response classes above.
      output.WriteRawTag(10);
      output.WriteString(ProductUuid);
    }
    if (FirmwarePackageVersion.Length != 0) {
      // Tag 18 is field 2, the package version string.
      output.WriteRawTag(18);
      output.WriteString(FirmwarePackageVersion);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public int CalculateSize() {
    int size = 0;
    if (ProductUuid.Length != 0) {
      // For example, a version "1.2.3" adds 1 tag byte + 1 length byte + 5 = 7 bytes.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
    }
    if (FirmwarePackageVersion.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(FirmwarePackageVersion);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCode]
  public void MergeFrom(UpdateFirmwareByProductIdRequest other) {
    if (other == null) {
      return;
    }
    // An empty ProductUuid or FirmwarePackageVersion in the source leaves the current value
    // unchanged.
    if (other.ProductUuid.Length != 0) {
      ProductUuid = other.ProductUuid;
    }
    if (other.FirmwarePackageVersion.Length != 0) {
      FirmwarePackageVersion = other.FirmwarePackageVersion;
    }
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
          // If the same tag appears again later in the input, the later string replaces the
          // earlier one.
          ProductUuid = input.ReadString();
          break;
        }
        case 18: {
          FirmwarePackageVersion = input.ReadString();
          break;
        }
      }
    }
  }
}

#endregion
}
