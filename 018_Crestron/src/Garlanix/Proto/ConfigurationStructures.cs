/*
 * Defines two Protocol Buffers messages, HostInformation and its nested Display, and a static
 * holder that builds the file descriptor both messages refer back to. Reading goes through Parser
 * and MergeFrom(CodedInputStream), which switch on wire tags and keep any tag they do not
 * recognise in _unknownFields. Writing goes through CalculateSize and WriteTo, which skip empty
 * strings and then replay those unknown fields. HostInformation keeps a list of Display messages
 * and sends each one through the same codec paths. Each Descriptor property reaches the holder,
 * whose static constructor builds the descriptor on first use; the order in which it registers
 * messages fixes the indexes that the Descriptor lookups use.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

  /// <summary>Holder for reflection information generated from configuration_structures.proto</summary>
  public static class ConfigurationStructuresReflection {

    #region Descriptor
    /// <summary>File descriptor for configuration_structures.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Set once by the static constructor; it stays null until the class is first touched.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once before any member of this holder is used, so the Descriptor getter never sees an
    /// unbuilt descriptor.
    /// </summary>
    static ConfigurationStructuresReflection() {
      // The serialized descriptor is split into string pieces, joined with Concat, and turned back
      // into bytes before the descriptor is built from them.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch5jb25maWd1cmF0aW9uX3N0cnVjdHVyZXMucHJvdG8SCmxvZ2kucHJvdG8a",
            "DGNvbW1vbi5wcm90byKQAwoPSG9zdEluZm9ybWF0aW9uEhYKDmhhcmR3YXJl",
            "X21vZGVsGAEgASgJEh0KFW9wZXJhdGluZ19zeXN0ZW1fbmFtZRgCIAEoCRIg",
            "ChhvcGVyYXRpbmdfc3lzdGVtX3ZlcnNpb24YAyABKAkSEQoJcHJvY2Vzc29y",
            "GAQgASgJEg4KBm1lbW9yeRgFIAEoCRI1CghkaXNwbGF5cxgGIAMoCzIjLmxv",
            "Z2kucHJvdG8uSG9zdEluZm9ybWF0aW9uLkRpc3BsYXkSEQoJaG9zdF9uYW1l",
            "GAcgASgJEhEKCXJvb21fbmFtZRgIIAEoCRIUCgxzeW5jX3ZlcnNpb24YCSAB",
            "KAkSGgoSc3luY19wcm94eV92ZXJzaW9uGAogASgJEh8KF3N5bmNfbWlkZGxl",
            "d2FyZV92ZXJzaW9uGAsgASgJEhwKFHN5bmNfaGFuZGxlcl92ZXJzaW9uGAwg",
            "ASgJGjMKB0Rpc3BsYXkSEgoKcmVzb2x1dGlvbhgBIAEoCRIUCgxyZWZyZXNo",
            "X3JhdGUYAiABKAkihQIKFUxvZ2lTeW5jQ29uZmlndXJhdGlvbhJLCg1jb25m",
            "aWd1cmF0aW9uGAEgAygLMjQubG9naS5wcm90by5Mb2dpU3luY0NvbmZpZ3Vy",
            "YXRpb24uQ29uZmlndXJhdGlvbkVudHJ5GjQKEkNvbmZpZ3VyYXRpb25FbnRy",
            "eRILCgNrZXkYASABKA0SDQoFdmFsdWUYAiABKAk6AjgBImkKBk9wdGlvbhIM",
            "CghSRVNFUlZFRBAAEhgKFENPTExFQ1RJTkdfQU5BTFlUSUNTEAESDQoJUk9P",
            "TV9OQU1FEAISEQoNRVVMQV9BQ0NFUFRFRBADEhUKEU9SR0FOSVpBVElPTl9O",
            "QU1FEARCJQojY29tLmxvZ2l0ZWNoLnZjLnN5bmMucHJvdG8ubWVzc2FnZXNi",
            "BnByb3RvMw=="));
      // Builds the descriptor with CommonReflection's descriptor as its one dependency. It maps
      // each CLR message type to its parser and to its property names, in declaration order; the
      // reflection layer matches those names to the descriptor's fields by position. The second
      // entry also registers a nested enum type, and its trailing array has a null slot for a
      // nested message.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Garlanix.Proto.CommonReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.HostInformation), global::Garlanix.Proto.HostInformation.Parser, new[]{ "HardwareModel", "OperatingSystemName", "OperatingSystemVersion", "Processor", "Memory", "Displays", "HostName", "RoomName", "SyncVersion", "SyncProxyVersion", "SyncMiddlewareVersion", "SyncHandlerVersion" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.HostInformation.Types.Display), global::Garlanix.Proto.HostInformation.Types.Display.Parser, new[]{ "Resolution", "RefreshRate" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::Garlanix.Proto.GarlanixSyncConfiguration), global::Garlanix.Proto.GarlanixSyncConfiguration.Parser, new[]{ "Configuration" }, null, new[]{ typeof(global::Garlanix.Proto.GarlanixSyncConfiguration.Types.Option) }, new pbr::GeneratedClrTypeInfo[] { null, })
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// One message made of eleven optional string fields and one repeated Display field. A string
  /// that is empty counts as unset, so it is neither written nor merged.
  /// </summary>
  public sealed class HostInformation : pb::IMessage<HostInformation> {
    /// <summary>
    /// Shared by every caller; each parse creates a fresh HostInformation through this factory and
    /// fills it with MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<HostInformation> _parser = new pb::MessageParser<HostInformation>(() => new HostInformation());
    /// <summary>
    /// Stays null until a tag that the switch in MergeFrom does not know is read, or until another
    /// message's unknown fields are merged in; every use of it checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>Field number for the "hardware_model" field.</summary>
    public const int HardwareModelFieldNumber = 1;
    /// <summary>Field number for the "operating_system_name" field.</summary>
    public const int OperatingSystemNameFieldNumber = 2;
    /// <summary>Field number for the "operating_system_version" field.</summary>
    public const int OperatingSystemVersionFieldNumber = 3;
    /// <summary>Field number for the "processor" field.</summary>
    public const int ProcessorFieldNumber = 4;
    /// <summary>Field number for the "memory" field.</summary>
    public const int MemoryFieldNumber = 5;
    /// <summary>Field number for the "displays" field.</summary>
    public const int DisplaysFieldNumber = 6;
    /// <summary>Field number for the "host_name" field.</summary>
    public const int HostNameFieldNumber = 7;
    /// <summary>Field number for the "room_name" field.</summary>
    public const int RoomNameFieldNumber = 8;
    /// <summary>Field number for the "sync_version" field.</summary>
    public const int SyncVersionFieldNumber = 9;
    /// <summary>Field number for the "sync_proxy_version" field.</summary>
    public const int SyncProxyVersionFieldNumber = 10;
    /// <summary>Field number for the "sync_middleware_version" field.</summary>
    public const int SyncMiddlewareVersionFieldNumber = 11;
    /// <summary>Field number for the "sync_handler_version" field.</summary>
    public const int SyncHandlerVersionFieldNumber = 12;

    /// <summary>
    /// Entry point for decoding bytes or streams into a new HostInformation.
    /// </summary>
    public static pb::MessageParser<HostInformation> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 0 relies on HostInformation being the first message registered for this file.
      // GarlanixSyncConfiguration follows it.
      get { return ConfigurationStructuresReflection.Descriptor.MessageTypes[0]; }
    }

    /// <summary>
    /// Explicit interface version, so code that holds only an IMessage still gets the same
    /// descriptor as the static property.
    /// </summary>
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public HostInformation() {
    }

    /// <summary>
    /// Copy constructor used by Clone. Strings are immutable, so the new message can share them.
    /// The displays list and the unknown fields are cloned instead, so that adding to or removing
    /// from the copy's list leaves the source untouched.
    /// </summary>
    public HostInformation(HostInformation other) : this() {
      hardwareModel_ = other.hardwareModel_;
      operatingSystemName_ = other.operatingSystemName_;
      operatingSystemVersion_ = other.operatingSystemVersion_;
      processor_ = other.processor_;
      memory_ = other.memory_;
      displays_ = other.displays_.Clone();
      hostName_ = other.hostName_;
      roomName_ = other.roomName_;
      syncVersion_ = other.syncVersion_;
      syncProxyVersion_ = other.syncProxyVersion_;
      syncMiddlewareVersion_ = other.syncMiddlewareVersion_;
      syncHandlerVersion_ = other.syncHandlerVersion_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public HostInformation Clone() {
      return new HostInformation(this);
    }

    /// <summary>
    /// Starts as the empty string rather than null. The setter rejects null, so every Length check
    /// in this class can run without a null test.
    /// </summary>
    private string hardwareModel_ = "";

    /// <summary>
    /// Throws ArgumentNullException through CheckNotNull when given null; to clear the field,
    /// assign "". Each other string property below follows the same rule.
    /// </summary>
    public string HardwareModel {
      get { return hardwareModel_; }
      set {
        hardwareModel_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string operatingSystemName_ = "";

    public string OperatingSystemName {
      get { return operatingSystemName_; }
      set {
        operatingSystemName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string operatingSystemVersion_ = "";

    public string OperatingSystemVersion {
      get { return operatingSystemVersion_; }
      set {
        operatingSystemVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string processor_ = "";

    public string Processor {
      get { return processor_; }
      set {
        processor_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string memory_ = "";

    public string Memory {
      get { return memory_; }
      set {
        memory_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// Codec for field 6. The 50 is the field's full wire tag: (6 &lt;&lt; 3) | 2, where 2 marks a
    /// length-delimited value, and each Display is written as its own tagged entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::Garlanix.Proto.HostInformation.Types.Display> _repeated_displays_codec =
        pb::FieldCodec.ForMessage(50, global::Garlanix.Proto.HostInformation.Types.Display.Parser);

    /// <summary>
    /// Readonly and never null. It has no setter, so callers change its contents rather than
    /// replace it.
    /// </summary>
    private readonly pbc::RepeatedField<global::Garlanix.Proto.HostInformation.Types.Display> displays_ = new pbc::RepeatedField<global::Garlanix.Proto.HostInformation.Types.Display>();

    public pbc::RepeatedField<global::Garlanix.Proto.HostInformation.Types.Display> Displays {
      get { return displays_; }
    }

    private string hostName_ = "";

    public string HostName {
      get { return hostName_; }
      set {
        hostName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string roomName_ = "";

    public string RoomName {
      get { return roomName_; }
      set {
        roomName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string syncVersion_ = "";

    public string SyncVersion {
      get { return syncVersion_; }
      set {
        syncVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string syncProxyVersion_ = "";

    public string SyncProxyVersion {
      get { return syncProxyVersion_; }
      set {
        syncProxyVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string syncMiddlewareVersion_ = "";

    public string SyncMiddlewareVersion {
      get { return syncMiddlewareVersion_; }
      set {
        syncMiddlewareVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    private string syncHandlerVersion_ = "";

    public string SyncHandlerVersion {
      get { return syncHandlerVersion_; }
      set {
        syncHandlerVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// Casts with as, so any non-HostInformation argument becomes null and the typed overload
    /// returns false.
    /// </summary>
    public override bool Equals(object other) {
      return Equals(other as HostInformation);
    }

    /// <summary>
    /// Value equality over every field, plus the unknown fields. It checks null first and then
    /// reference identity as a shortcut before comparing field by field.
    /// </summary>
    public bool Equals(HostInformation other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String != compares by value with ordinal rules, so case and culture differences count as
      // different.
      if (HardwareModel != other.HardwareModel) return false;
      if (OperatingSystemName != other.OperatingSystemName) return false;
      if (OperatingSystemVersion != other.OperatingSystemVersion) return false;
      if (Processor != other.Processor) return false;
      if (Memory != other.Memory) return false;
      // Compares the two display lists element by element in order, so the same entries in a
      // different order are not equal.
      if(!displays_.Equals(other.displays_)) return false;
      if (HostName != other.HostName) return false;
      if (RoomName != other.RoomName) return false;
      if (SyncVersion != other.SyncVersion) return false;
      if (SyncProxyVersion != other.SyncProxyVersion) return false;
      if (SyncMiddlewareVersion != other.SyncMiddlewareVersion) return false;
      if (SyncHandlerVersion != other.SyncHandlerVersion) return false;
      // The static object.Equals handles the case where one or both unknown-field sets are null.
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts at 1 and XORs in the hash of each non-empty field. Empty strings are left out, the
    /// same as in Equals, where two empty strings match, so equal messages always get equal hashes.
    /// </summary>
    public override int GetHashCode() {
      int hash = 1;
      if (HardwareModel.Length != 0) hash ^= HardwareModel.GetHashCode();
      if (OperatingSystemName.Length != 0) hash ^= OperatingSystemName.GetHashCode();
      if (OperatingSystemVersion.Length != 0) hash ^= OperatingSystemVersion.GetHashCode();
      if (Processor.Length != 0) hash ^= Processor.GetHashCode();
      if (Memory.Length != 0) hash ^= Memory.GetHashCode();
      // Added with no emptiness check, because the list is never null.
      hash ^= displays_.GetHashCode();
      if (HostName.Length != 0) hash ^= HostName.GetHashCode();
      if (RoomName.Length != 0) hash ^= RoomName.GetHashCode();
      if (SyncVersion.Length != 0) hash ^= SyncVersion.GetHashCode();
      if (SyncProxyVersion.Length != 0) hash ^= SyncProxyVersion.GetHashCode();
      if (SyncMiddlewareVersion.Length != 0) hash ^= SyncMiddlewareVersion.GetHashCode();
      if (SyncHandlerVersion.Length != 0) hash ^= SyncHandlerVersion.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// Returns the JSON form of the message for logs and debugging; it is not meant for exchanging
    /// data.
    /// </summary>
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Writes the fields in ascending field-number order and skips empty strings, so a message with
    /// nothing set writes zero bytes. Unknown fields read earlier are written last.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      if (HardwareModel.Length != 0) {
        // Tag 10 is (1 << 3) | 2: field 1 as a length-delimited string. Each later tag adds 8, one
        // field number step, so field 2 is 18 and field 12 is 98.
        output.WriteRawTag(10);
        output.WriteString(HardwareModel);
      }
      if (OperatingSystemName.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(OperatingSystemName);
      }
      if (OperatingSystemVersion.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(OperatingSystemVersion);
      }
      if (Processor.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Processor);
      }
      if (Memory.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(Memory);
      }
      // Writes one tag-50 entry per Display; an empty list writes nothing.
      displays_.WriteTo(output, _repeated_displays_codec);
      if (HostName.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(HostName);
      }
      if (RoomName.Length != 0) {
        output.WriteRawTag(66);
        output.WriteString(RoomName);
      }
      if (SyncVersion.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(SyncVersion);
      }
      if (SyncProxyVersion.Length != 0) {
        output.WriteRawTag(82);
        output.WriteString(SyncProxyVersion);
      }
      if (SyncMiddlewareVersion.Length != 0) {
        output.WriteRawTag(90);
        output.WriteString(SyncMiddlewareVersion);
      }
      if (SyncHandlerVersion.Length != 0) {
        output.WriteRawTag(98);
        output.WriteString(SyncHandlerVersion);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    }

    /// <summary>
    /// Must agree byte for byte with WriteTo, because callers use it to size buffers and length
    /// prefixes before writing. It walks the same fields under the same emptiness checks.
    /// </summary>
    public int CalculateSize() {
      int size = 0;
      if (HardwareModel.Length != 0) {
        // Every tag here is below 128, so it takes one varint byte. ComputeStringSize adds the
        // length prefix and the UTF-8 bytes, so HardwareModel "abc" counts 1 + (1 + 3) = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(HardwareModel);
      }
      if (OperatingSystemName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(OperatingSystemName);
      }
      if (OperatingSystemVersion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(OperatingSystemVersion);
      }
      if (Processor.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Processor);
      }
      if (Memory.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Memory);
      }
      // Counts every entry's tag, length prefix and body; for an empty list it adds 0.
      size += displays_.CalculateSize(_repeated_displays_codec);
      if (HostName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(HostName);
      }
      if (RoomName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RoomName);
      }
      if (SyncVersion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncVersion);
      }
      if (SyncProxyVersion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncProxyVersion);
      }
      if (SyncMiddlewareVersion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncMiddlewareVersion);
      }
      if (SyncHandlerVersion.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncHandlerVersion);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merges another message into this one; a null argument does nothing. A non-empty string from
    /// other replaces this one's value, and an empty string leaves it as it is.
    /// </summary>
    public void MergeFrom(HostInformation other) {
      if (other == null) {
        return;
      }
      if (other.HardwareModel.Length != 0) {
        HardwareModel = other.HardwareModel;
      }
      if (other.OperatingSystemName.Length != 0) {
        OperatingSystemName = other.OperatingSystemName;
      }
      if (other.OperatingSystemVersion.Length != 0) {
        OperatingSystemVersion = other.OperatingSystemVersion;
      }
      if (other.Processor.Length != 0) {
        Processor = other.Processor;
      }
      if (other.Memory.Length != 0) {
        Memory = other.Memory;
      }
      // Appends other's displays after the existing ones rather than replacing them, so merging
      // the same message twice doubles the list.
      displays_.Add(other.displays_);
      if (other.HostName.Length != 0) {
        HostName = other.HostName;
      }
      if (other.RoomName.Length != 0) {
        RoomName = other.RoomName;
      }
      if (other.SyncVersion.Length != 0) {
        SyncVersion = other.SyncVersion;
      }
      if (other.SyncProxyVersion.Length != 0) {
        SyncProxyVersion = other.SyncProxyVersion;
      }
      if (other.SyncMiddlewareVersion.Length != 0) {
        SyncMiddlewareVersion = other.SyncMiddlewareVersion;
      }
      if (other.SyncHandlerVersion.Length != 0) {
        SyncHandlerVersion = other.SyncHandlerVersion;
      }
      // Combines both unknown-field sets; the result stays null only if both sides were null.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Reads tags until ReadTag returns 0, which marks the end of the input. Each known tag sets
    /// its field through the property setter, so if a string field appears more than once, the last
    /// value wins.
    /// </summary>
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            // Any tag this switch does not list, from a newer schema or an unexpected wire type,
            // is read and kept here rather than dropped. WriteTo and CalculateSize then include
            // it, so a decode and re-encode keeps that data.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            HardwareModel = input.ReadString();
            break;
          }
          case 18: {
            OperatingSystemName = input.ReadString();
            break;
          }
          case 26: {
            OperatingSystemVersion = input.ReadString();
            break;
          }
          case 34: {
            Processor = input.ReadString();
            break;
          }
          case 42: {
            Memory = input.ReadString();
            break;
          }
          // Each tag-50 entry is one length-delimited Display. AddEntriesFrom parses it with
          // Display.Parser and appends it, so the entries keep the order in which they were read.
          case 50: {
            displays_.AddEntriesFrom(input, _repeated_displays_codec);
            break;
          }
          case 58: {
            HostName = input.ReadString();
            break;
          }
          case 66: {
            RoomName = input.ReadString();
            break;
          }
          case 74: {
            SyncVersion = input.ReadString();
            break;
          }
          case 82: {
            SyncProxyVersion = input.ReadString();
            break;
          }
          case 90: {
            SyncMiddlewareVersion = input.ReadString();
            break;
          }
          case 98: {
            SyncHandlerVersion = input.ReadString();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the HostInformation message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static class Types {
      /// <summary>
      /// Nested message with two string fields. It follows the same rules as HostInformation: empty
      /// means unset, null is rejected, and unknown tags are kept.
      /// </summary>
      public sealed class Display : pb::IMessage<Display> {
        private static readonly pb::MessageParser<Display> _parser = new pb::MessageParser<Display>(() => new Display());
        private pb::UnknownFieldSet _unknownFields;

        public static pb::MessageParser<Display> Parser { get { return _parser; } }

        public static pbr::MessageDescriptor Descriptor {
          // Reached through the parent's descriptor; index 0 is right because Display is the only
          // nested message registered for HostInformation.
          get { return global::Garlanix.Proto.HostInformation.Descriptor.NestedTypes[0]; }
        }

        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        /// <summary>Field number for the "resolution" field.</summary>
        public const int ResolutionFieldNumber = 1;
        private string resolution_ = "";

        /// <summary>Field number for the "refresh_rate" field.</summary>
        public const int RefreshRateFieldNumber = 2;
        private string refreshRate_ = "";

        public Display() {
        }

        /// <summary>
        /// Both strings can be shared because strings are immutable. Only the unknown fields need a
        /// clone, so that the two objects do not share a mutable set.
        /// </summary>
        public Display(Display other) : this() {
          resolution_ = other.resolution_;
          refreshRate_ = other.refreshRate_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        public Display Clone() {
          return new Display(this);
        }

        public string Resolution {
          get { return resolution_; }
          set {
            resolution_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        public string RefreshRate {
          get { return refreshRate_; }
          set {
            refreshRate_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        public override bool Equals(object other) {
          return Equals(other as Display);
        }

        /// <summary>
        /// Compares Resolution and RefreshRate as ordinal strings, then the unknown fields. It
        /// returns false for null and true at once for the same instance.
        /// </summary>
        public bool Equals(Display other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Resolution != other.Resolution) return false;
          if (RefreshRate != other.RefreshRate) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Starts at 1 and XORs in only the non-empty strings, which keeps it consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode() {
          int hash = 1;
          if (Resolution.Length != 0) hash ^= Resolution.GetHashCode();
          if (RefreshRate.Length != 0) hash ^= RefreshRate.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        /// <summary>
        /// Tag 10 is field 1 and tag 18 is field 2, both length-delimited; a Display with both
        /// strings empty and no unknown fields writes nothing.
        /// </summary>
        public void WriteTo(pb::CodedOutputStream output) {
          if (Resolution.Length != 0) {
            output.WriteRawTag(10);
            output.WriteString(Resolution);
          }
          if (RefreshRate.Length != 0) {
            output.WriteRawTag(18);
            output.WriteString(RefreshRate);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(output);
          }
        }

        /// <summary>
        /// Mirrors WriteTo: Resolution "1920x1080" adds 1 + (1 + 9) = 11 bytes.
        /// </summary>
        public int CalculateSize() {
          int size = 0;
          if (Resolution.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Resolution);
          }
          if (RefreshRate.Length != 0) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(RefreshRate);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        /// <summary>
        /// A non-empty string from other overwrites this one's value; null input and empty strings
        /// change nothing.
        /// </summary>
        public void MergeFrom(Display other) {
          if (other == null) {
            return;
          }
          if (other.Resolution.Length != 0) {
            Resolution = other.Resolution;
          }
          if (other.RefreshRate.Length != 0) {
            RefreshRate = other.RefreshRate;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Same loop as HostInformation's reader: it stops when ReadTag returns 0, and every tag
        /// other than 10 and 18 is kept in _unknownFields.
        /// </summary>
        public void MergeFrom(pb::CodedInputStream input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                break;
              case 10: {
                Resolution = input.ReadString();
                break;
              }
              case 18: {
                RefreshRate = input.ReadString();
                break;
              }
            }
          }
        }
      }

    }
    #endregion

  }
  #endregion
}

#endregion Designer generated code
