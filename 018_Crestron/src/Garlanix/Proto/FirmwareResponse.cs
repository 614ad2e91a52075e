/*
 * Holds a protobuf response message that carries at most one of five firmware-related
 * sub-responses in a single oneof slot. The active sub-message lives in one object field, and a
 * case enum records which one it is. Every getter, Equals, GetHashCode, WriteTo, CalculateSize and
 * both MergeFrom overloads check that enum before touching the slot. Parsing goes through the
 * static parser, which builds an empty instance and fills it from a stream. Tags it does not
 * recognise are kept in an unknown-field set, so they survive a read followed by a write.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

#region Messages
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class FirmwareResponse : pb::IMessage<FirmwareResponse>
{
    /// <summary>
    /// The factory lambda gives the parser a fresh empty message each time, and the parser then
    /// fills it by reading the stream.
    /// </summary>
    private static readonly pb::MessageParser<FirmwareResponse> _parser = new pb::MessageParser<FirmwareResponse>(() => new FirmwareResponse());
    /// <summary>
    /// Stays null until an unrecognised tag is read or merged in; WriteTo, CalculateSize and
    /// GetHashCode all skip it while it is null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pb::MessageParser<FirmwareResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static pbr::MessageDescriptor Descriptor {
      // Takes the descriptor at position 11 in the message list of the file descriptor exposed by
      // FirmwareRequestsReflection.
      get { return global::Garlanix.Proto.FirmwareRequestsReflection.Descriptor.MessageTypes[11]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public FirmwareResponse() {
      // A partial method with no implementation is dropped by the compiler, so this call costs
      // nothing unless another part of the class defines it.
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public FirmwareResponse(FirmwareResponse other) : this() {
      // Only the active case is copied, through Clone, so the new message does not share the
      // sub-message object with the source; when the case is None nothing is copied.
      switch (other.ResponseCase) {
        case ResponseOneofCase.GetFirmwareUpdateProgressResponse:
          GetFirmwareUpdateProgressResponse = other.GetFirmwareUpdateProgressResponse.Clone();
          break;
        case ResponseOneofCase.GetLatestFirmwareByProductIdResponse:
          GetLatestFirmwareByProductIdResponse = other.GetLatestFirmwareByProductIdResponse.Clone();
          break;
        case ResponseOneofCase.UpdateFirmwareByIdResponse:
          UpdateFirmwareByIdResponse = other.UpdateFirmwareByIdResponse.Clone();
          break;
        case ResponseOneofCase.UpdateAllFirmwareResponse:
          UpdateAllFirmwareResponse = other.UpdateAllFirmwareResponse.Clone();
          break;
        case ResponseOneofCase.SetFirmwareUpdateScheduleResponse:
          SetFirmwareUpdateScheduleResponse = other.SetFirmwareUpdateScheduleResponse.Clone();
          break;
      }

      // The unknown fields are cloned as well, so later merges into the copy leave the source's
      // set untouched.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public FirmwareResponse Clone() {
      return new FirmwareResponse(this);
    }

    /// <summary>Field number for the "get_firmware_update_progress_response" field.</summary>
    public const int GetFirmwareUpdateProgressResponseFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Garlanix.Proto.GetFirmwareUpdateProgressResponse GetFirmwareUpdateProgressResponse {
      // Returns null whenever another case, or None, is active, even though response_ may still
      // hold an object of another type.
      get { return responseCase_ == ResponseOneofCase.GetFirmwareUpdateProgressResponse ? (global::Garlanix.Proto.GetFirmwareUpdateProgressResponse) response_ : null; }
      set {
        // The setter stores the value and sets the case together, replacing any other active
        // member; assigning null resets the case to None and empties the slot.
        response_ = value;
        responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.GetFirmwareUpdateProgressResponse;
      }
    }

    /// <summary>Field number for the "get_latest_firmware_by_product_id_response" field.</summary>
    public const int GetLatestFirmwareByProductIdResponseFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Garlanix.Proto.GetLatestFirmwareByProductIdResponse GetLatestFirmwareByProductIdResponse {
      get { return responseCase_ == ResponseOneofCase.GetLatestFirmwareByProductIdResponse ? (global::Garlanix.Proto.GetLatestFirmwareByProductIdResponse) response_ : null; }
      set {
        response_ = value;
        responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.GetLatestFirmwareByProductIdResponse;
      }
    }

    /// <summary>Field number for the "update_firmware_by_id_response" field.</summary>
    public const int UpdateFirmwareByIdResponseFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Garlanix.Proto.UpdateFirmwareByProductIdResponse UpdateFirmwareByIdResponse {
      get { return responseCase_ == ResponseOneofCase.UpdateFirmwareByIdResponse ? (global::Garlanix.Proto.UpdateFirmwareByProductIdResponse) response_ : null; }
      set {
        response_ = value;
        responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.UpdateFirmwareByIdResponse;
      }
    }

    /// <summary>Field number for the "update_all_firmware_response" field.</summary>
    public const int UpdateAllFirmwareResponseFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Garlanix.Proto.UpdateAllFirmwareResponse UpdateAllFirmwareResponse {
      get { return responseCase_ == ResponseOneofCase.UpdateAllFirmwareResponse ? (global::Garlanix.Proto.UpdateAllFirmwareResponse) response_ : null; }
      set {
        response_ = value;
        responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.UpdateAllFirmwareResponse;
      }
    }

    /// <summary>Field number for the "set_firmware_update_schedule_response" field.</summary>
    public const int SetFirmwareUpdateScheduleResponseFieldNumber = 6;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Garlanix.Proto.SetFirmwareUpdateScheduleResponse SetFirmwareUpdateScheduleResponse {
      get { return responseCase_ == ResponseOneofCase.SetFirmwareUpdateScheduleResponse ? (global::Garlanix.Proto.SetFirmwareUpdateScheduleResponse) response_ : null; }
      set {
        response_ = value;
        responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.SetFirmwareUpdateScheduleResponse;
      }
    }

    /// <summary>
    /// This single shared slot backs all five oneof properties; responseCase_ tells the getters
    /// which cast is valid.
    /// </summary>
    private object response_;
    /// <summary>Enum of possible cases for the "response" oneof.</summary>
    public enum ResponseOneofCase {
      /// <summary>
      /// Each member's value equals the proto field number of its property, so the enum values 2 to
      /// 6 match the FieldNumber constants, and None (0) means no member is set.
      /// </summary>
      None = 0,
      GetFirmwareUpdateProgressResponse = 2,
      GetLatestFirmwareByProductIdResponse = 3,
      UpdateFirmwareByIdResponse = 4,
      UpdateAllFirmwareResponse = 5,
      SetFirmwareUpdateScheduleResponse = 6,
    }
    private ResponseOneofCase responseCase_ = ResponseOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public ResponseOneofCase ResponseCase {
      get { return responseCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void ClearResponse() {
      // The case and the slot are reset together, so the slot never keeps an object while the case
      // reads None.
      responseCase_ = ResponseOneofCase.None;
      response_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override bool Equals(object other) {
      // A non-FirmwareResponse argument becomes null through the as cast and so compares as
      // unequal.
      return Equals(other as FirmwareResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public bool Equals(FirmwareResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Because inactive getters return null, at most one of these five comparisons can see
      // non-null values on both sides, and object.Equals treats two nulls as equal.
      if (!object.Equals(GetFirmwareUpdateProgressResponse, other.GetFirmwareUpdateProgressResponse)) return false;
      if (!object.Equals(GetLatestFirmwareByProductIdResponse, other.GetLatestFirmwareByProductIdResponse)) return false;
      if (!object.Equals(UpdateFirmwareByIdResponse, other.UpdateFirmwareByIdResponse)) return false;
      if (!object.Equals(UpdateAllFirmwareResponse, other.UpdateAllFirmwareResponse)) return false;
      if (!object.Equals(SetFirmwareUpdateScheduleResponse, other.SetFirmwareUpdateScheduleResponse)) return false;
      // The explicit case check covers a message whose case is set while another has None and the
      // same null values.
      if (ResponseCase != other.ResponseCase) return false;
      // The unknown fields take part, so two messages that differ only in unrecognised tags are
      // not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override int GetHashCode() {
      int hash = 1;
      // Only the active member's hash is mixed in. For example, with case
      // UpdateFirmwareByIdResponse the result is 1 XOR that member's hash XOR 4, then XOR the
      // unknown-field hash if there is one.
      if (responseCase_ == ResponseOneofCase.GetFirmwareUpdateProgressResponse) hash ^= GetFirmwareUpdateProgressResponse.GetHashCode();
      if (responseCase_ == ResponseOneofCase.GetLatestFirmwareByProductIdResponse) hash ^= GetLatestFirmwareByProductIdResponse.GetHashCode();
      if (responseCase_ == ResponseOneofCase.UpdateFirmwareByIdResponse) hash ^= UpdateFirmwareByIdResponse.GetHashCode();
      if (responseCase_ == ResponseOneofCase.UpdateAllFirmwareResponse) hash ^= UpdateAllFirmwareResponse.GetHashCode();
      if (responseCase_ == ResponseOneofCase.SetFirmwareUpdateScheduleResponse) hash ^= SetFirmwareUpdateScheduleResponse.GetHashCode();
      hash ^= (int) responseCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public override string ToString() {
      // Produces diagnostic JSON text from the message contents, not the binary wire form.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void WriteTo(pb::CodedOutputStream output) {
      // Since responseCase_ holds a single value, at most one of these five branches writes
      // anything.
      if (responseCase_ == ResponseOneofCase.GetFirmwareUpdateProgressResponse) {
        // 18 is the wire tag for field 2 with length-delimited wire type, computed as (2 << 3) |
        // 2; WriteMessage then writes the length prefix and the body.
        output.WriteRawTag(18);
        output.WriteMessage(GetFirmwareUpdateProgressResponse);
      }
      if (responseCase_ == ResponseOneofCase.GetLatestFirmwareByProductIdResponse) {
        // 26 = (3 << 3) | 2, the length-delimited tag for field 3.
        output.WriteRawTag(26);
        output.WriteMessage(GetLatestFirmwareByProductIdResponse);
      }
      if (responseCase_ == ResponseOneofCase.UpdateFirmwareByIdResponse) {
        // 34 = (4 << 3) | 2, the length-delimited tag for field 4.
        output.WriteRawTag(34);
        output.WriteMessage(UpdateFirmwareByIdResponse);
      }
      if (responseCase_ == ResponseOneofCase.UpdateAllFirmwareResponse) {
        // 42 = (5 << 3) | 2, the length-delimited tag for field 5.
        output.WriteRawTag(42);
        output.WriteMessage(UpdateAllFirmwareResponse);
      }
      if (responseCase_ == ResponseOneofCase.SetFirmwareUpdateScheduleResponse) {
        // 50 = (6 << 3) | 2, the length-delimited tag for field 6.
        output.WriteRawTag(50);
        output.WriteMessage(SetFirmwareUpdateScheduleResponse);
      }
      if (_unknownFields != null) {
        // Unknown fields are written after the known field, keeping tags that were read but not
        // understood.
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public int CalculateSize() {
      int size = 0;
      if (responseCase_ == ResponseOneofCase.GetFirmwareUpdateProgressResponse) {
        // The 1 counts the single-byte tag (18 here), and ComputeMessageSize adds the length
        // prefix plus the sub-message body, the same bytes WriteTo emits.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(GetFirmwareUpdateProgressResponse);
      }
      if (responseCase_ == ResponseOneofCase.GetLatestFirmwareByProductIdResponse) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(GetLatestFirmwareByProductIdResponse);
      }
      if (responseCase_ == ResponseOneofCase.UpdateFirmwareByIdResponse) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(UpdateFirmwareByIdResponse);
      }
      if (responseCase_ == ResponseOneofCase.UpdateAllFirmwareResponse) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(UpdateAllFirmwareResponse);
      }
      if (responseCase_ == ResponseOneofCase.SetFirmwareUpdateScheduleResponse) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SetFirmwareUpdateScheduleResponse);
      }
      if (_unknownFields != null) {
        // The unknown-field size is added so the total matches what WriteTo writes.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(FirmwareResponse other) {
      // A null argument is ignored, leaving this message unchanged.
      if (other == null) {
        return;
      }
      // When the other message's case is None, no branch runs and only its unknown fields are
      // merged.
      switch (other.ResponseCase) {
        case ResponseOneofCase.GetFirmwareUpdateProgressResponse:
          // The getter returns null when this message holds a different case, so a new instance is
          // assigned, which switches the oneof and drops the old member; when the case matches,
          // the existing member is merged into in place.
          if (GetFirmwareUpdateProgressResponse == null) {
            GetFirmwareUpdateProgressResponse = new global::Garlanix.Proto.GetFirmwareUpdateProgressResponse();
          }
          // Field-level merging is left to the sub-message's own MergeFrom.
          GetFirmwareUpdateProgressResponse.MergeFrom(other.GetFirmwareUpdateProgressResponse);
          break;
        case ResponseOneofCase.GetLatestFirmwareByProductIdResponse:
          if (GetLatestFirmwareByProductIdResponse == null) {
            GetLatestFirmwareByProductIdResponse = new global::Garlanix.Proto.GetLatestFirmwareByProductIdResponse();
          }
          GetLatestFirmwareByProductIdResponse.MergeFrom(other.GetLatestFirmwareByProductIdResponse);
          break;
        case ResponseOneofCase.UpdateFirmwareByIdResponse:
          if (UpdateFirmwareByIdResponse == null) {
            UpdateFirmwareByIdResponse = new global::Garlanix.Proto.UpdateFirmwareByProductIdResponse();
          }
          UpdateFirmwareByIdResponse.MergeFrom(other.UpdateFirmwareByIdResponse);
          break;
        case ResponseOneofCase.UpdateAllFirmwareResponse:
          if (UpdateAllFirmwareResponse == null) {
            UpdateAllFirmwareResponse = new global::Garlanix.Proto.UpdateAllFirmwareResponse();
          }
          UpdateAllFirmwareResponse.MergeFrom(other.UpdateAllFirmwareResponse);
          break;
        case ResponseOneofCase.SetFirmwareUpdateScheduleResponse:
          if (SetFirmwareUpdateScheduleResponse == null) {
            SetFirmwareUpdateScheduleResponse = new global::Garlanix.Proto.SetFirmwareUpdateScheduleResponse();
          }
          SetFirmwareUpdateScheduleResponse.MergeFrom(other.SetFirmwareUpdateScheduleResponse);
          break;
      }

      // Unknown fields from both messages are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag not listed below, including other fields and other wire types, is stored in
            // the unknown-field set rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 18: {
            // A fresh builder is created each time so that a sub-message of another case is never
            // merged into this one.
            global::Garlanix.Proto.GetFirmwareUpdateProgressResponse subBuilder = new global::Garlanix.Proto.GetFirmwareUpdateProgressResponse();
            // When this case is already active, its current contents are copied into the builder
            // first, so repeated occurrences of field 2 in the stream combine rather than
            // overwrite.
            if (responseCase_ == ResponseOneofCase.GetFirmwareUpdateProgressResponse) {
              subBuilder.MergeFrom(GetFirmwareUpdateProgressResponse);
            }
            // ReadMessage reads the length prefix and then fills the builder from that many bytes.
            input.ReadMessage(subBuilder);
            // Assigning through the property sets the case too, so if several oneof tags appear in
            // the stream the last one read wins.
            GetFirmwareUpdateProgressResponse = subBuilder;
            break;
          }
          case 26: {
            // Same pattern as tag 18: an earlier field 3 value is merged in first, and any other
            // active case is replaced.
            global::Garlanix.Proto.GetLatestFirmwareByProductIdResponse subBuilder = new global::Garlanix.Proto.GetLatestFirmwareByProductIdResponse();
            if (responseCase_ == ResponseOneofCase.GetLatestFirmwareByProductIdResponse) {
              subBuilder.MergeFrom(GetLatestFirmwareByProductIdResponse);
            }
            input.ReadMessage(subBuilder);
            GetLatestFirmwareByProductIdResponse = subBuilder;
            break;
          }
          case 34: {
            // The builder type is UpdateFirmwareByProductIdResponse, matching the type of the
            // UpdateFirmwareByIdResponse property it is assigned to.
            global::Garlanix.Proto.UpdateFirmwareByProductIdResponse subBuilder = new global::Garlanix.Proto.UpdateFirmwareByProductIdResponse();
            if (responseCase_ == ResponseOneofCase.UpdateFirmwareByIdResponse) {
              subBuilder.MergeFrom(UpdateFirmwareByIdResponse);
            }
            input.ReadMessage(subBuilder);
            UpdateFirmwareByIdResponse = subBuilder;
            break;
          }
          case 42: {
            // Same read-and-merge pattern for field 5.
            global::Garlanix.Proto.UpdateAllFirmwareResponse subBuilder = new global::Garlanix.Proto.UpdateAllFirmwareResponse();
            if (responseCase_ == ResponseOneofCase.UpdateAllFirmwareResponse) {
              subBuilder.MergeFrom(UpdateAllFirmwareResponse);
            }
            input.ReadMessage(subBuilder);
            UpdateAllFirmwareResponse = subBuilder;
            break;
          }
          case 50: {
            // Same read-and-merge pattern for field 6, the last member of the oneof.
            global::Garlanix.Proto.SetFirmwareUpdateScheduleResponse subBuilder = new global::Garlanix.Proto.SetFirmwareUpdateScheduleResponse();
            if (responseCase_ == ResponseOneofCase.SetFirmwareUpdateScheduleResponse) {
              subBuilder.MergeFrom(SetFirmwareUpdateScheduleResponse);
            }
            input.ReadMessage(subBuilder);
            SetFirmwareUpdateScheduleResponse = subBuilder;
            break;
          }
        }
      }
    }

  }

#endregion

}

#endregion Designer generated code
