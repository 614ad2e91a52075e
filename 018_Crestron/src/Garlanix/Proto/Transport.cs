/*
 * Defines two Protocol Buffers message classes that turn Garlanix sync traffic into bytes and
 * back. GarlanixSyncMessage holds an optional Header plus at most one of six body messages.
 * Request holds at most one of four request payloads, and a Request can itself be the body of a
 * GarlanixSyncMessage. Each class keeps its single active body in one object slot, tagged by a
 * case enum, and every member decides what is set by reading that enum. Serialization goes through
 * WriteTo and CalculateSize, parsing goes through MergeFrom(CodedInputStream) via the static
 * Parser, and fields the class does not recognise are kept and written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
namespace Garlanix.Proto {

  /// <summary>
  /// Envelope message: field 1 is the header, and fields 2 through 7 form the "message" oneof, so
  /// setting one body clears whichever body was set before.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class GarlanixSyncMessage : pb::IMessage<GarlanixSyncMessage>
  {
    /// <summary>
    /// One shared parser whose factory hands out empty instances, so parsing always starts from a
    /// message with no header, no body and no unknown fields.
    /// </summary>
    private static readonly pb::MessageParser<GarlanixSyncMessage> _parser = new pb::MessageParser<GarlanixSyncMessage>(() => new GarlanixSyncMessage());
    /// <summary>
    /// Holds tags and data for fields this class has no case for, so they survive a
    /// parse-then-write round trip; it stays null until such a field arrives.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<GarlanixSyncMessage> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 is this message's position in the file descriptor's list of message types, so it
      // must stay in step with TransportReflection if messages are added or reordered.
      get { return global::Garlanix.Proto.TransportReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GarlanixSyncMessage() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GarlanixSyncMessage(GarlanixSyncMessage other) : this() {
      // A deep copy, so later changes to the copy's header do not show up in the source, and the
      // reverse.
      header_ = other.header_ != null ? other.header_.Clone() : null;
      // Only the active body is cloned; the setter used in each branch also copies the case
      // across, so the copy reports the same MessageCase as the source.
      switch (other.MessageCase) {
        case MessageOneofCase.Ack:
          Ack = other.Ack.Clone();
          break;
        case MessageOneofCase.Request:
          Request = other.Request.Clone();
          break;
        case MessageOneofCase.Response:
          Response = other.Response.Clone();
          break;
        case MessageOneofCase.Event:
          Event = other.Event.Clone();
          break;
        case MessageOneofCase.Pong:
          Pong = other.Pong.Clone();
          break;
        case MessageOneofCase.Kill:
          Kill = other.Kill.Clone();
          break;
      }

      // Unknown fields are cloned as well, so the copy writes out the same extra bytes the source
      // would.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GarlanixSyncMessage Clone() {
      // Delegates to the copy constructor, so the result shares no mutable sub-message with this
      // instance.
      return new GarlanixSyncMessage(this);
    }

    /// <summary>Field number for the "header" field.</summary>
    public const int HeaderFieldNumber = 1;
    /// <summary>
    /// Stays null until it is set or a field 1 is read; WriteTo and CalculateSize skip it while it
    /// is null.
    /// </summary>
    private global::Garlanix.Proto.Header header_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Header Header {
      get { return header_; }
      set {
        header_ = value;
      }
    }

    /// <summary>Field number for the "ack" field.</summary>
    public const int AckFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Ack Ack {
      // Returns null unless Ack is the active case, even though message_ may hold another body, so
      // a caller never gets a cast exception from a mismatched case.
      get { return messageCase_ == MessageOneofCase.Ack ? (global::Garlanix.Proto.Ack) message_ : null; }
      set {
        message_ = value;
        // Assigning null clears the oneof completely, whichever case was active. Assigning a value
        // overwrites the slot used by every other case, so setting Ack after Request drops the
        // Request.
        messageCase_ = value == null ? MessageOneofCase.None : MessageOneofCase.Ack;
      }
    }

    /// <summary>Field number for the "request" field.</summary>
    public const int RequestFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Request Request {
      get { return messageCase_ == MessageOneofCase.Request ? (global::Garlanix.Proto.Request) message_ : null; }
      set {
        message_ = value;
        messageCase_ = value == null ? MessageOneofCase.None : MessageOneofCase.Request;
      }
    }

    /// <summary>Field number for the "response" field.</summary>
    public const int ResponseFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Response Response {
      get { return messageCase_ == MessageOneofCase.Response ? (global::Garlanix.Proto.Response) message_ : null; }
      set {
        message_ = value;
        messageCase_ = value == null ? MessageOneofCase.None : MessageOneofCase.Response;
      }
    }

    /// <summary>Field number for the "event" field.</summary>
    public const int EventFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Event Event {
      get { return messageCase_ == MessageOneofCase.Event ? (global::Garlanix.Proto.Event) message_ : null; }
      set {
        message_ = value;
        messageCase_ = value == null ? MessageOneofCase.None : MessageOneofCase.Event;
      }
    }

    /// <summary>Field number for the "pong" field.</summary>
    public const int PongFieldNumber = 6;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Pong Pong {
      get { return messageCase_ == MessageOneofCase.Pong ? (global::Garlanix.Proto.Pong) message_ : null; }
      set {
        message_ = value;
        messageCase_ = value == null ? MessageOneofCase.None : MessageOneofCase.Pong;
      }
    }

    /// <summary>Field number for the "kill" field.</summary>
    public const int KillFieldNumber = 7;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.Kill Kill {
      get { return messageCase_ == MessageOneofCase.Kill ? (global::Garlanix.Proto.Kill) message_ : null; }
      set {
        message_ = value;
        messageCase_ = value == null ? MessageOneofCase.None : MessageOneofCase.Kill;
      }
    }

    /// <summary>
    /// The single storage slot shared by all six body properties; which property it belongs to is
    /// known only from messageCase_.
    /// </summary>
    private object message_;
    /// <summary>Enum of possible cases for the "message" oneof.</summary>
    public enum MessageOneofCase {
      /// <summary>
      /// Every nonzero value equals the field number of its property (Ack = 2 up to Kill = 7), and
      /// the GetHashCode mix depends on that number.
      /// </summary>
      None = 0,
      Ack = 2,
      Request = 3,
      Response = 4,
      Event = 5,
      Pong = 6,
      Kill = 7,
    }
    /// <summary>
    /// The case tag read by every body getter. It must change together with message_, which is why
    /// every setter and ClearMessage assign both.
    /// </summary>
    private MessageOneofCase messageCase_ = MessageOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public MessageOneofCase MessageCase {
      get { return messageCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearMessage() {
      // Resets both the tag and the slot, so no stale body object stays referenced after clearing.
      messageCase_ = MessageOneofCase.None;
      message_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as GarlanixSyncMessage);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(GarlanixSyncMessage other) {
      // A null argument is never equal, and the same reference is equal without comparing fields.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Each body getter returns null for any case that is not active, so for the inactive cases
      // this chain compares null with null, and only the active body and the header are compared
      // by value.
      if (!object.Equals(Header, other.Header)) return false;
      if (!object.Equals(Ack, other.Ack)) return false;
      if (!object.Equals(Request, other.Request)) return false;
      if (!object.Equals(Response, other.Response)) return false;
      if (!object.Equals(Event, other.Event)) return false;
      if (!object.Equals(Pong, other.Pong)) return false;
      if (!object.Equals(Kill, other.Kill)) return false;
      // Still needed after the body checks because a body may compare equal by value while the two
      // cases differ.
      if (MessageCase != other.MessageCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the header, the active body, the case number and the unknown
      // fields. For example, with only an Ack set the result is 1 ^ Ack hash ^ 2.
      int hash = 1;
      if (header_ != null) hash ^= Header.GetHashCode();
      if (messageCase_ == MessageOneofCase.Ack) hash ^= Ack.GetHashCode();
      if (messageCase_ == MessageOneofCase.Request) hash ^= Request.GetHashCode();
      if (messageCase_ == MessageOneofCase.Response) hash ^= Response.GetHashCode();
      if (messageCase_ == MessageOneofCase.Event) hash ^= Event.GetHashCode();
      if (messageCase_ == MessageOneofCase.Pong) hash ^= Pong.GetHashCode();
      if (messageCase_ == MessageOneofCase.Kill) hash ^= Kill.GetHashCode();
      // Mixing in the case number gives different hashes to two messages whose bodies hash the
      // same but sit in different cases.
      hash ^= (int) messageCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Returns a JSON-style diagnostic string from the protobuf library; it is not the wire
      // format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (header_ != null) {
        // Raw tag 10 is (field 1 << 3) | wire type 2, the length-delimited type used for nested
        // messages. WriteMessage then writes a length prefix followed by the header's bytes.
        output.WriteRawTag(10);
        output.WriteMessage(Header);
      }
      if (messageCase_ == MessageOneofCase.Ack) {
        // The same rule gives 18 for field 2, and the later tags 26, 34, 42, 50 and 58 cover
        // fields 3 through 7. Only the branch matching messageCase_ runs, so at most one body is
        // written.
        output.WriteRawTag(18);
        output.WriteMessage(Ack);
      }
      if (messageCase_ == MessageOneofCase.Request) {
        output.WriteRawTag(26);
        output.WriteMessage(Request);
      }
      if (messageCase_ == MessageOneofCase.Response) {
        output.WriteRawTag(34);
        output.WriteMessage(Response);
      }
      if (messageCase_ == MessageOneofCase.Event) {
        output.WriteRawTag(42);
        output.WriteMessage(Event);
      }
      if (messageCase_ == MessageOneofCase.Pong) {
        output.WriteRawTag(50);
        output.WriteMessage(Pong);
      }
      if (messageCase_ == MessageOneofCase.Kill) {
        output.WriteRawTag(58);
        output.WriteMessage(Kill);
      }
      // Unknown fields are written last, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (header_ != null) {
        // The 1 counts the single tag byte, since every field number here is below 16.
        // ComputeMessageSize includes the length prefix, so a header of 5 bytes adds 1 + (1 + 5) =
        // 7.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Header);
      }
      if (messageCase_ == MessageOneofCase.Ack) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Ack);
      }
      if (messageCase_ == MessageOneofCase.Request) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Request);
      }
      if (messageCase_ == MessageOneofCase.Response) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Response);
      }
      if (messageCase_ == MessageOneofCase.Event) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Event);
      }
      if (messageCase_ == MessageOneofCase.Pong) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Pong);
      }
      if (messageCase_ == MessageOneofCase.Kill) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Kill);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(GarlanixSyncMessage other) {
      if (other == null) {
        return;
      }
      // Merges the header field by field instead of replacing it, so fields already set here
      // survive unless the other header overrides them.
      if (other.header_ != null) {
        if (header_ == null) {
          Header = new global::Garlanix.Proto.Header();
        }
        Header.MergeFrom(other.Header);
      }
      // If other has the same case as this message, the bodies are merged. If the case differs,
      // the getter returns null, so a fresh body replaces the current one and the old body is
      // dropped.
      switch (other.MessageCase) {
        case MessageOneofCase.Ack:
          // The null check covers both an unset oneof and a different active case, because in both
          // situations the getter returns null.
          if (Ack == null) {
            Ack = new global::Garlanix.Proto.Ack();
          }
          Ack.MergeFrom(other.Ack);
          break;
        case MessageOneofCase.Request:
          if (Request == null) {
            Request = new global::Garlanix.Proto.Request();
          }
          Request.MergeFrom(other.Request);
          break;
        case MessageOneofCase.Response:
          if (Response == null) {
            Response = new global::Garlanix.Proto.Response();
          }
          Response.MergeFrom(other.Response);
          break;
        case MessageOneofCase.Event:
          if (Event == null) {
            Event = new global::Garlanix.Proto.Event();
          }
          Event.MergeFrom(other.Event);
          break;
        case MessageOneofCase.Pong:
          if (Pong == null) {
            Pong = new global::Garlanix.Proto.Pong();
          }
          Pong.MergeFrom(other.Pong);
          break;
        case MessageOneofCase.Kill:
          if (Kill == null) {
            Kill = new global::Garlanix.Proto.Kill();
          }
          Kill.MergeFrom(other.Kill);
          break;
      }

      // Combines both sets of unknown fields, and the result can still be null when neither side
      // has any.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of input, so the loop reads fields until the stream or the
      // current length-limited sub-message is used up.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag with no case below, including a known field number sent with an unexpected
            // wire type, is stored as an unknown field rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            // A repeated field 1 is read into the existing header, so later occurrences merge into
            // it as protobuf requires for message fields.
            if (header_ == null) {
              Header = new global::Garlanix.Proto.Header();
            }
            input.ReadMessage(Header);
            break;
          }
          case 18: {
            // The body is parsed into a new object, not straight into the active slot, so a failed
            // read does not leave a half-filled Ack installed as the body.
            global::Garlanix.Proto.Ack subBuilder = new global::Garlanix.Proto.Ack();
            // If Ack is already active, its contents are copied in first, so a second Ack field on
            // the wire merges with the first one instead of replacing it.
            if (messageCase_ == MessageOneofCase.Ack) {
              subBuilder.MergeFrom(Ack);
            }
            input.ReadMessage(subBuilder);
            // The setter makes Ack the active case, so a later field 3 to 7 in the same stream
            // replaces it; the last body case on the wire wins.
            Ack = subBuilder;
            break;
          }
          case 26: {
            global::Garlanix.Proto.Request subBuilder = new global::Garlanix.Proto.Request();
            if (messageCase_ == MessageOneofCase.Request) {
              subBuilder.MergeFrom(Request);
            }
            input.ReadMessage(subBuilder);
            Request = subBuilder;
            break;
          }
          case 34: {
            global::Garlanix.Proto.Response subBuilder = new global::Garlanix.Proto.Response();
            if (messageCase_ == MessageOneofCase.Response) {
              subBuilder.MergeFrom(Response);
            }
            input.ReadMessage(subBuilder);
            Response = subBuilder;
            break;
          }
          case 42: {
            global::Garlanix.Proto.Event subBuilder = new global::Garlanix.Proto.Event();
            if (messageCase_ == MessageOneofCase.Event) {
              subBuilder.MergeFrom(Event);
            }
            input.ReadMessage(subBuilder);
            Event = subBuilder;
            break;
          }
          case 50: {
            global::Garlanix.Proto.Pong subBuilder = new global::Garlanix.Proto.Pong();
            if (messageCase_ == MessageOneofCase.Pong) {
              subBuilder.MergeFrom(Pong);
            }
            input.ReadMessage(subBuilder);
            Pong = subBuilder;
            break;
          }
          case 58: {
            global::Garlanix.Proto.Kill subBuilder = new global::Garlanix.Proto.Kill();
            if (messageCase_ == MessageOneofCase.Kill) {
              subBuilder.MergeFrom(Kill);
            }
            input.ReadMessage(subBuilder);
            Kill = subBuilder;
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Request sent in a GarlanixSyncMessage
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class Request : pb::IMessage<Request>
  {
    /// <summary>
    /// One shared parser that builds empty Request instances for each parse.
    /// </summary>
    private static readonly pb::MessageParser<Request> _parser = new pb::MessageParser<Request>(() => new Request());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<Request> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 in the file descriptor's message list, right after GarlanixSyncMessage's index 1,
      // so it depends on the message order in TransportReflection.
      get { return global::Garlanix.Proto.TransportReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Request() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Request(Request other) : this() {
      // Copies only the active payload, deep-cloned, and the setter copies the case as well. A
      // Request with no payload copies as an empty Request.
      switch (other.PayloadCase) {
        case PayloadOneofCase.FirmwareRequest:
          FirmwareRequest = other.FirmwareRequest.Clone();
          break;
        case PayloadOneofCase.ProductRequest:
          ProductRequest = other.ProductRequest.Clone();
          break;
        case PayloadOneofCase.ConfigurationRequest:
          ConfigurationRequest = other.ConfigurationRequest.Clone();
          break;
        case PayloadOneofCase.VideoSettingsRequest:
          VideoSettingsRequest = other.VideoSettingsRequest.Clone();
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Request Clone() {
      return new Request(this);
    }

    /// <summary>Field number for the "firmware_request" field.</summary>
    public const int FirmwareRequestFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.FirmwareRequest FirmwareRequest {
      // Same pattern as the envelope bodies: null unless FirmwareRequest is the active payload
      // case.
      get { return payloadCase_ == PayloadOneofCase.FirmwareRequest ? (global::Garlanix.Proto.FirmwareRequest) payload_ : null; }
      set {
        payload_ = value;
        // Assigning null clears the payload case. A non-null value takes over the one payload slot
        // and drops any other request type stored there.
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.FirmwareRequest;
      }
    }

    /// <summary>Field number for the "product_request" field.</summary>
    public const int ProductRequestFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.ProductRequest ProductRequest {
      get { return payloadCase_ == PayloadOneofCase.ProductRequest ? (global::Garlanix.Proto.ProductRequest) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.ProductRequest;
      }
    }

    /// <summary>Field number for the "configuration_request" field.</summary>
    public const int ConfigurationRequestFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.GarlanixSyncConfigurationRequest ConfigurationRequest {
      get { return payloadCase_ == PayloadOneofCase.ConfigurationRequest ? (global::Garlanix.Proto.GarlanixSyncConfigurationRequest) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.ConfigurationRequest;
      }
    }

    /// <summary>Field number for the "video_settings_request" field.</summary>
    public const int VideoSettingsRequestFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Garlanix.Proto.VideoSettingsRequest VideoSettingsRequest {
      get { return payloadCase_ == PayloadOneofCase.VideoSettingsRequest ? (global::Garlanix.Proto.VideoSettingsRequest) payload_ : null; }
      set {
        payload_ = value;
        payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.VideoSettingsRequest;
      }
    }

    /// <summary>
    /// Shared storage for the four payload properties; only payloadCase_ says how to read it.
    /// </summary>
    private object payload_;
    /// <summary>Enum of possible cases for the "payload" oneof.</summary>
    public enum PayloadOneofCase {
      /// <summary>
      /// Payload numbering starts at 2, and the class has no field numbered 1; each nonzero value
      /// equals its property's field number.
      /// </summary>
      None = 0,
      FirmwareRequest = 2,
      ProductRequest = 3,
      ConfigurationRequest = 4,
      VideoSettingsRequest = 5,
    }
    private PayloadOneofCase payloadCase_ = PayloadOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PayloadOneofCase PayloadCase {
      get { return payloadCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearPayload() {
      payloadCase_ = PayloadOneofCase.None;
      payload_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as Request);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(Request other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(FirmwareRequest, other.FirmwareRequest)) return false;
      if (!object.Equals(ProductRequest, other.ProductRequest)) return false;
      if (!object.Equals(ConfigurationRequest, other.ConfigurationRequest)) return false;
      if (!object.Equals(VideoSettingsRequest, other.VideoSettingsRequest)) return false;
      // The payload getters return null outside the active case, so this comparison of cases is
      // what tells apart two Requests whose active payloads differ.
      if (PayloadCase != other.PayloadCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (payloadCase_ == PayloadOneofCase.FirmwareRequest) hash ^= FirmwareRequest.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.ProductRequest) hash ^= ProductRequest.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.ConfigurationRequest) hash ^= ConfigurationRequest.GetHashCode();
      if (payloadCase_ == PayloadOneofCase.VideoSettingsRequest) hash ^= VideoSettingsRequest.GetHashCode();
      // Mixes the case number in after the payload hash, so a FirmwareRequest payload adds ^ 2 and
      // a VideoSettingsRequest payload adds ^ 5.
      hash ^= (int) payloadCase_;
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
      if (payloadCase_ == PayloadOneofCase.FirmwareRequest) {
        // Tags 18, 26, 34 and 42 are fields 2 to 5 with the length-delimited wire type, and only
        // the active payload's branch runs.
        output.WriteRawTag(18);
        output.WriteMessage(FirmwareRequest);
      }
      if (payloadCase_ == PayloadOneofCase.ProductRequest) {
        output.WriteRawTag(26);
        output.WriteMessage(ProductRequest);
      }
      if (payloadCase_ == PayloadOneofCase.ConfigurationRequest) {
        output.WriteRawTag(34);
        output.WriteMessage(ConfigurationRequest);
      }
      if (payloadCase_ == PayloadOneofCase.VideoSettingsRequest) {
        output.WriteRawTag(42);
        output.WriteMessage(VideoSettingsRequest);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (payloadCase_ == PayloadOneofCase.FirmwareRequest) {
        // One tag byte plus the payload's length-prefixed size; this must match what WriteTo
        // emits, or callers that allocate from this size will get a buffer of the wrong length.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirmwareRequest);
      }
      if (payloadCase_ == PayloadOneofCase.ProductRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ProductRequest);
      }
      if (payloadCase_ == PayloadOneofCase.ConfigurationRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ConfigurationRequest);
      }
      if (payloadCase_ == PayloadOneofCase.VideoSettingsRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(VideoSettingsRequest);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Request other) {
      if (other == null) {
        return;
      }
      // The same rule as the envelope: a matching case merges into the existing payload, while a
      // different case replaces it with a fresh object merged from other.
      switch (other.PayloadCase) {
        case PayloadOneofCase.FirmwareRequest:
          // A null result here also covers a different active case, and in that case the
          // assignment below switches payloadCase_.
          if (FirmwareRequest == null) {
            FirmwareRequest = new global::Garlanix.Proto.FirmwareRequest();
          }
          FirmwareRequest.MergeFrom(other.FirmwareRequest);
          break;
        case PayloadOneofCase.ProductRequest:
          if (ProductRequest == null) {
            ProductRequest = new global::Garlanix.Proto.ProductRequest();
          }
          ProductRequest.MergeFrom(other.ProductRequest);
          break;
        case PayloadOneofCase.ConfigurationRequest:
          if (ConfigurationRequest == null) {
            ConfigurationRequest = new global::Garlanix.Proto.GarlanixSyncConfigurationRequest();
          }
          ConfigurationRequest.MergeFrom(other.ConfigurationRequest);
          break;
        case PayloadOneofCase.VideoSettingsRequest:
          if (VideoSettingsRequest == null) {
            VideoSettingsRequest = new global::Garlanix.Proto.VideoSettingsRequest();
          }
          VideoSettingsRequest.MergeFrom(other.VideoSettingsRequest);
          break;
      }

      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Reads tags until ReadTag returns 0, sending unrecognised tags to _unknownFields through
      // the default branch.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 18: {
            global::Garlanix.Proto.FirmwareRequest subBuilder = new global::Garlanix.Proto.FirmwareRequest();
            // Copies in an existing FirmwareRequest first, so repeated field-2 entries merge in
            // the order they appear.
            if (payloadCase_ == PayloadOneofCase.FirmwareRequest) {
              subBuilder.MergeFrom(FirmwareRequest);
            }
            input.ReadMessage(subBuilder);
            // Only now is the parsed payload installed as active, which replaces any other request
            // type read earlier in the same stream.
            FirmwareRequest = subBuilder;
            break;
          }
          case 26: {
            global::Garlanix.Proto.ProductRequest subBuilder = new global::Garlanix.Proto.ProductRequest();
            if (payloadCase_ == PayloadOneofCase.ProductRequest) {
              subBuilder.MergeFrom(ProductRequest);
            }
            input.ReadMessage(subBuilder);
            ProductRequest = subBuilder;
            break;
          }
          case 34: {
            global::Garlanix.Proto.GarlanixSyncConfigurationRequest subBuilder = new global::Garlanix.Proto.GarlanixSyncConfigurationRequest();
            if (payloadCase_ == PayloadOneofCase.ConfigurationRequest) {
              subBuilder.MergeFrom(ConfigurationRequest);
            }
            input.ReadMessage(subBuilder);
            ConfigurationRequest = subBuilder;
            break;
          }
          case 42: {
            global::Garlanix.Proto.VideoSettingsRequest subBuilder = new global::Garlanix.Proto.VideoSettingsRequest();
            if (payloadCase_ == PayloadOneofCase.VideoSettingsRequest) {
              subBuilder.MergeFrom(VideoSettingsRequest);
            }
            input.ReadMessage(subBuilder);
            VideoSettingsRequest = subBuilder;
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
