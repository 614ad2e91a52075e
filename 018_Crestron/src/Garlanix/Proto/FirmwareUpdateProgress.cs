/*
 * Holds the progress of a firmware update on one device as a Protocol Buffers message: three
 * strings, two floats and an unsigned count of seconds. Instances come from the static parser, the
 * constructors or Clone. MergeFrom fills them from a CodedInputStream or from another message, and
 * WriteTo writes them out, with CalculateSize giving the exact byte count WriteTo will emit. A
 * field at its default (empty string, 0F, 0) is skipped when writing, sizing, hashing and merging,
 * so a default value and an absent one look the same on the wire. Tags the reader does not match
 * are kept in _unknownFields and written back after the known fields.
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
  /// Used to signal progress of ongoing firmware update. Sent through
  /// FirmwareUpdateProgressChangedEvent.
  /// </summary>
  public sealed class FirmwareUpdateProgress : pb::IMessage<FirmwareUpdateProgress> {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<FirmwareUpdateProgress> Parser { get { return _parser; } }
    /// <summary>
    /// One shared parser whose factory makes a fresh empty message for each parse.
    /// </summary>
    private static readonly pb::MessageParser<FirmwareUpdateProgress> _parser = new pb::MessageParser<FirmwareUpdateProgress>(() => new FirmwareUpdateProgress());
    /// <summary>
    /// Stays null until an unmatched tag is read; every use either checks for null or passes it to
    /// an UnknownFieldSet helper.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 ties this class to the second message type in that file descriptor, so the order
      // of messages there must stay in step with this index.
      get { return global::Garlanix.Proto.FirmwareStructuresReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public FirmwareUpdateProgress() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public FirmwareUpdateProgress(FirmwareUpdateProgress other) : this() {
      // Strings are immutable and the other known fields are value types, so plain assignment
      // gives an independent copy; only the unknown field set is cloned.
      productUuid_ = other.productUuid_;
      deviceUuid_ = other.deviceUuid_;
      firmwarePackageVersion_ = other.firmwarePackageVersion_;
      currentProgress_ = other.currentProgress_;
      overallProgress_ = other.overallProgress_;
      remainingUpdateTime_ = other.remainingUpdateTime_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public FirmwareUpdateProgress Clone() {
      return new FirmwareUpdateProgress(this);
    }

    /// <summary>Field number for the "product_uuid" field.</summary>
    public const int ProductUuidFieldNumber = 1;
    /// <summary>
    /// Starts as an empty string rather than null so the Length checks below cannot hit null; the
    /// setter keeps it that way by rejecting null through CheckNotNull.
    /// </summary>
    private string productUuid_ = "";
    /// <summary>
    /// The firmware update is on an individual device belonging to a product.
    /// This device will be belonging to the product with uuid product_id.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string ProductUuid {
      get { return productUuid_; }
      set {
        productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "device_uuid" field.</summary>
    public const int DeviceUuidFieldNumber = 2;
    private string deviceUuid_ = "";
    /// <summary>
    /// uuid of the device that is being updated.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string DeviceUuid {
      get { return deviceUuid_; }
      set {
        deviceUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "firmware_package_version" field.</summary>
    public const int FirmwarePackageVersionFieldNumber = 3;
    private string firmwarePackageVersion_ = "";
    /// <summary>
    /// Version of the firmware package.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string FirmwarePackageVersion {
      get { return firmwarePackageVersion_; }
      set {
        firmwarePackageVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "current_progress" field.</summary>
    public const int CurrentProgressFieldNumber = 4;
    private float currentProgress_;
    /// <summary>
    /// Percentage.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float CurrentProgress {
      get { return currentProgress_; }
      set {
        currentProgress_ = value;
      }
    }

    /// <summary>Field number for the "overall_progress" field.</summary>
    public const int OverallProgressFieldNumber = 5;
    private float overallProgress_;
    /// <summary>
    /// Percentage.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float OverallProgress {
      get { return overallProgress_; }
      set {
        overallProgress_ = value;
      }
    }

    /// <summary>Field number for the "remaining_update_time" field.</summary>
    public const int RemainingUpdateTimeFieldNumber = 6;
    private uint remainingUpdateTime_;
    /// <summary>
    /// Remaining package update time for all devices in seconds.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint RemainingUpdateTime {
      get { return remainingUpdateTime_; }
      set {
        remainingUpdateTime_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The as cast yields null for null or any other type, and the typed overload then returns
      // false.
      return Equals(other as FirmwareUpdateProgress);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(FirmwareUpdateProgress other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ProductUuid != other.ProductUuid) return false;
      if (DeviceUuid != other.DeviceUuid) return false;
      if (FirmwarePackageVersion != other.FirmwarePackageVersion) return false;
      // The bitwise comparer treats two NaNs with identical bits as equal and tells 0F from -0F,
      // unlike the == operator.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(CurrentProgress, other.CurrentProgress)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(OverallProgress, other.OverallProgress)) return false;
      if (RemainingUpdateTime != other.RemainingUpdateTime) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each non-default field, so a message with every field at its
      // default and no unknown fields hashes to 1.
      int hash = 1;
      if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
      if (DeviceUuid.Length != 0) hash ^= DeviceUuid.GetHashCode();
      if (FirmwarePackageVersion.Length != 0) hash ^= FirmwarePackageVersion.GetHashCode();
      if (CurrentProgress != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(CurrentProgress);
      if (OverallProgress != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(OverallProgress);
      if (RemainingUpdateTime != 0) hash ^= RemainingUpdateTime.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Produces JSON text for debugging and logging, not for the wire.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Tag 10 is (1 << 3) | 2: field 1 with wire type 2, the length-delimited form used for
      // strings; 18 and 26 below are fields 2 and 3 the same way.
      if (ProductUuid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      if (DeviceUuid.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(DeviceUuid);
      }
      if (FirmwarePackageVersion.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(FirmwarePackageVersion);
      }
      if (CurrentProgress != 0F) {
        // Tag 37 is (4 << 3) | 5, wire type 5 for a fixed four-byte float; 45 below is field 5 in
        // the same form.
        output.WriteRawTag(37);
        output.WriteFloat(CurrentProgress);
      }
      if (OverallProgress != 0F) {
        output.WriteRawTag(45);
        output.WriteFloat(OverallProgress);
      }
      if (RemainingUpdateTime != 0) {
        // Tag 48 is (6 << 3) | 0, wire type 0 for a varint.
        output.WriteRawTag(48);
        output.WriteUInt32(RemainingUpdateTime);
      }
      // Writing unknown fields after the known ones lets a message be re-serialised without losing
      // data this class does not model.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must agree byte for byte with WriteTo; each tag costs one byte here because every field
      // number is below 16.
      int size = 0;
      if (ProductUuid.Length != 0) {
        // ComputeStringSize counts the length prefix plus the UTF-8 bytes; for example "1.2" gives
        // 1 + 3 = 4, and the tag byte makes it 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
      }
      if (DeviceUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceUuid);
      }
      if (FirmwarePackageVersion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(FirmwarePackageVersion);
      }
      if (CurrentProgress != 0F) {
        // One tag byte plus four fixed bytes for the float, whatever its value.
        size += 1 + 4;
      }
      if (OverallProgress != 0F) {
        size += 1 + 4;
      }
      if (RemainingUpdateTime != 0) {
        // The varint grows with the value: 120 seconds takes one byte and 300 takes two, so this
        // field costs 2 or 3 bytes in those cases.
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(RemainingUpdateTime);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(FirmwareUpdateProgress other) {
      // Merging from null leaves this message unchanged.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so merging from a message whose ProductUuid is "" keeps
      // the current value; merging can never reset a field to its default.
      if (other.ProductUuid.Length != 0) {
        ProductUuid = other.ProductUuid;
      }
      if (other.DeviceUuid.Length != 0) {
        DeviceUuid = other.DeviceUuid;
      }
      if (other.FirmwarePackageVersion.Length != 0) {
        FirmwarePackageVersion = other.FirmwarePackageVersion;
      }
      if (other.CurrentProgress != 0F) {
        CurrentProgress = other.CurrentProgress;
      }
      if (other.OverallProgress != 0F) {
        OverallProgress = other.OverallProgress;
      }
      if (other.RemainingUpdateTime != 0) {
        RemainingUpdateTime = other.RemainingUpdateTime;
      }
      // Unknown fields from both messages are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop; if a tag occurs twice, the
      // later value overwrites the earlier one.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not matched below, including a known field number arriving with a different
            // wire type, is stored as unknown rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // Goes through the property setter, so the null check there also applies to parsed
            // input.
            ProductUuid = input.ReadString();
            break;
          }
          case 18: {
            DeviceUuid = input.ReadString();
            break;
          }
          case 26: {
            FirmwarePackageVersion = input.ReadString();
            break;
          }
          case 37: {
            // Tags 37 and 45 are read as fixed four-byte floats, matching the wire type written by
            // WriteTo.
            CurrentProgress = input.ReadFloat();
            break;
          }
          case 45: {
            OverallProgress = input.ReadFloat();
            break;
          }
          case 48: {
            RemainingUpdateTime = input.ReadUInt32();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
