/*
 * Defines two protocol buffer message classes for firmware update events on top of
 * Google.Protobuf. FirmwareUpdateSchedulingEvent carries a product UUID string, a product model
 * enum and an optional nested ScheduledUpdate. FirmwareEvent is a wrapper that holds at most one
 * of five event messages at a time, tracked by an EventOneofCase value, and the scheduling event
 * is its fifth choice. Each class serializes itself through WriteTo and sizes the result through
 * CalculateSize, and the two must agree. Each rebuilds itself through MergeFrom, either from a
 * CodedInputStream or from another instance. Tags neither class recognizes are kept in an
 * UnknownFieldSet and written back out, so a parse-then-write round trip keeps them.
 */
using System;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Garlanix.Proto
{
    /// <summary>
    /// Message with three fields: the product UUID (field 1, string), the product model (field 2,
    /// enum) and the scheduled update (field 3, nested message). A field at its default value
    /// counts as absent throughout, and the defaults are an empty string, enum 0 and null. Such a
    /// field is not written, not sized, not hashed and not merged over a value that is already set.
    /// </summary>
    public sealed class FirmwareUpdateSchedulingEvent : pb::IMessage<FirmwareUpdateSchedulingEvent>
    {
        /// <summary>
        /// Shared parser whose factory supplies an empty instance; the parser then fills that
        /// instance through MergeFrom(CodedInputStream).
        /// </summary>
        private static readonly pb::MessageParser<FirmwareUpdateSchedulingEvent> _parser = new pb::MessageParser<FirmwareUpdateSchedulingEvent>(() => new FirmwareUpdateSchedulingEvent());
        /// <summary>
        /// Holds fields read from input whose tag matches no case in MergeFrom. It stays null until
        /// one arrives, and the code that uses it either tests for null or goes through the static
        /// UnknownFieldSet helpers.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [System.Diagnostics.DebuggerNonUserCode]
        public static pb::MessageParser<FirmwareUpdateSchedulingEvent> Parser { get { return _parser; } }

        [System.Diagnostics.DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Looks up this message's descriptor by its position in the file descriptor's message
            // list, so this index has to stay in step with that list.
            get { return FirmwareEventsReflection.Descriptor.MessageTypes[4]; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateSchedulingEvent()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateSchedulingEvent(FirmwareUpdateSchedulingEvent other) : this()
        {
            // Strings are immutable, so sharing the reference is enough, and the enum on the next
            // line is copied by value.
            productUuid_ = other.productUuid_;
            productModel_ = other.productModel_;
            // The nested message goes through Clone instead of sharing the reference, and a null
            // source leaves the copy's field null.
            scheduledUpdate_ = other.scheduledUpdate_ != null ? other.scheduledUpdate_.Clone() : null;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateSchedulingEvent Clone()
        {
            return new FirmwareUpdateSchedulingEvent(this);
        }

        public const int ProductUuidFieldNumber = 1;
        private string productUuid_ = "";
        [System.Diagnostics.DebuggerNonUserCode]
        public string ProductUuid
        {
            get { return productUuid_; }
            // Null is rejected with an ArgumentNullException from ProtoPreconditions. An empty
            // string is the way to mean unset, and it is also the value that WriteTo skips.
            set { productUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public const int ProductModelFieldNumber = 2;
        /// <summary>
        /// Enum value 0 counts as unset: WriteTo, CalculateSize, GetHashCode and MergeFrom(other)
        /// all test against 0.
        /// </summary>
        private Product.Types.Model productModel_;
        [System.Diagnostics.DebuggerNonUserCode]
        public Product.Types.Model ProductModel
        {
            get { return productModel_; }
            set { productModel_ = value; }
        }

        public const int ScheduledUpdateFieldNumber = 3;
        /// <summary>
        /// Null means the field is absent. Both MergeFrom overloads create the message on demand
        /// when the input or the other instance supplies one.
        /// </summary>
        private ScheduledUpdate scheduledUpdate_;
        [System.Diagnostics.DebuggerNonUserCode]
        public ScheduledUpdate ScheduledUpdate
        {
            get { return scheduledUpdate_; }
            set { scheduledUpdate_ = value; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as FirmwareUpdateSchedulingEvent);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(FirmwareUpdateSchedulingEvent other)
        {
            // Reference checks come first. The string and enum are then compared by value, and the
            // nested message is compared with object.Equals, which gives true when both sides are
            // null. Unknown fields also take part, so two events that differ only in unrecognized
            // data are not equal.
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (ProductUuid != other.ProductUuid) return false;
            if (ProductModel != other.ProductModel) return false;
            if (!object.Equals(ScheduledUpdate, other.ScheduledUpdate)) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public override int GetHashCode()
        {
            // Starts at 1 and XORs in the hash of each non-default field, so a message with every
            // field at default and no unknown fields hashes to 1. Equal messages take the same
            // branches and so hash alike.
            int hash = 1;
            if (ProductUuid.Length != 0) hash ^= ProductUuid.GetHashCode();
            if (ProductModel != 0) hash ^= ProductModel.GetHashCode();
            if (scheduledUpdate_ != null) hash ^= ScheduledUpdate.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void WriteTo(pb::CodedOutputStream output)
        {
            // Each field is written as a tag byte followed by its value, in field-number order.
            // The tag is (field number << 3) | wire type. That gives 10 = 1<<3|2 for the
            // length-delimited string, 16 = 2<<3|0 for the varint enum and 26 = 3<<3|2 for the
            // length-delimited nested message.
            if (ProductUuid.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(ProductUuid);
            }
            if (ProductModel != 0)
            {
                output.WriteRawTag(16);
                output.WriteEnum((int)ProductModel);
            }
            if (scheduledUpdate_ != null)
            {
                output.WriteRawTag(26);
                output.WriteMessage(ScheduledUpdate);
            }
            // Unknown fields go after the known ones, so fields this class does not recognize
            // survive a read-write round trip.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public int CalculateSize()
        {
            // Mirrors WriteTo branch for branch. The leading 1 per field is the single tag byte,
            // which holds because field numbers 1 to 3 fit their tag in one byte. Any change to
            // WriteTo needs the same change here, or length prefixes computed from this size will
            // not match the bytes written. Example: a 36-character ASCII UUID alone gives 1 + (1
            // length byte + 36) = 38.
            int size = 0;
            if (ProductUuid.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductUuid);
            }
            if (ProductModel != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int)ProductModel);
            }
            if (scheduledUpdate_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(ScheduledUpdate);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(FirmwareUpdateSchedulingEvent other)
        {
            // A null source is ignored. Scalars from the source overwrite this instance only when
            // they are non-default, so merging an empty message changes nothing.
            if (other == null)
            {
                return;
            }
            if (other.ProductUuid.Length != 0)
            {
                ProductUuid = other.ProductUuid;
            }
            if (other.ProductModel != 0)
            {
                ProductModel = other.ProductModel;
            }
            if (other.scheduledUpdate_ != null)
            {
                // The nested message is merged field by field into the existing one rather than
                // replaced, and it is created first if absent.
                if (scheduledUpdate_ == null)
                {
                    scheduledUpdate_ = new ScheduledUpdate();
                }
                ScheduledUpdate.MergeFrom(other.ScheduledUpdate);
            }
            // Unknown fields from both sides are combined into one set.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            // ReadTag returns 0 at the end of the input, which ends the loop. Each recognized
            // scalar tag overwrites its field, so a repeated string or enum keeps the last value
            // seen.
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    default:
                        // Any other tag is stored in the unknown field set instead of being
                        // dropped. This includes a known field number that arrives with a
                        // different wire type, such as field 1 as a varint, which has tag 8.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 10:
                        ProductUuid = input.ReadString();
                        break;
                    case 16:
                        // The raw enum number is cast without a range check, so a number the enum
                        // does not name is kept as it is.
                        productModel_ = (Product.Types.Model)input.ReadEnum();
                        break;
                    case 26:
                        // A repeated occurrence of field 3 merges into the nested message already
                        // present rather than replacing it.
                        if (scheduledUpdate_ == null)
                        {
                            scheduledUpdate_ = new ScheduledUpdate();
                        }
                        input.ReadMessage(scheduledUpdate_);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Wrapper that holds one of five event messages as a protobuf oneof. event_ stores the current
    /// value and eventCase_ says which type it is, and only the property setters and ClearEvent
    /// write them, always together.
    /// </summary>
    public sealed class FirmwareEvent : pb::IMessage<FirmwareEvent>
    {
        /// <summary>
        /// Shared parser with the same role as the one in FirmwareUpdateSchedulingEvent.
        /// </summary>
        private static readonly pb::MessageParser<FirmwareEvent> _parser = new pb::MessageParser<FirmwareEvent>(() => new FirmwareEvent());
        private pb::UnknownFieldSet _unknownFields;

        [System.Diagnostics.DebuggerNonUserCode]
        public static pb::MessageParser<FirmwareEvent> Parser { get { return _parser; } }

        [System.Diagnostics.DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Same positional lookup as the scheduling event, one index further on.
            get { return FirmwareEventsReflection.Descriptor.MessageTypes[5]; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareEvent()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareEvent(FirmwareEvent other) : this()
        {
            // Only the active case is cloned. With EventCase None no branch matches and the copy
            // starts empty. Assigning through the setters sets the copy's eventCase_ along with
            // event_.
            switch (other.EventCase)
            {
                case EventOneofCase.FirmwareUpdateProgressEvent:
                    FirmwareUpdateProgressEvent = other.FirmwareUpdateProgressEvent.Clone();
                    break;
                case EventOneofCase.FirmwareUpdateStartedEvent:
                    FirmwareUpdateStartedEvent = other.FirmwareUpdateStartedEvent.Clone();
                    break;
                case EventOneofCase.FirmwareUpdateErrorEvent:
                    FirmwareUpdateErrorEvent = other.FirmwareUpdateErrorEvent.Clone();
                    break;
                case EventOneofCase.FirmwareUpdateCompletedEvent:
                    FirmwareUpdateCompletedEvent = other.FirmwareUpdateCompletedEvent.Clone();
                    break;
                case EventOneofCase.FirmwareUpdateSchedulingEvent:
                    FirmwareUpdateSchedulingEvent = other.FirmwareUpdateSchedulingEvent.Clone();
                    break;
            }
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareEvent Clone()
        {
            return new FirmwareEvent(this);
        }

        public const int FirmwareUpdateProgressEventFieldNumber = 1;
        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateProgressEvent FirmwareUpdateProgressEvent
        {
            // Returns the stored value only when this is the active case and null otherwise, even
            // though event_ may then hold a different message type.
            get { return eventCase_ == EventOneofCase.FirmwareUpdateProgressEvent ? (FirmwareUpdateProgressEvent)event_ : null; }
            set
            {
                // Assigning replaces whatever case was active before. Assigning null resets the
                // case to None, so no stale case is left behind.
                event_ = value;
                eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.FirmwareUpdateProgressEvent;
            }
        }

        public const int FirmwareUpdateStartedEventFieldNumber = 2;
        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateStartedEvent FirmwareUpdateStartedEvent
        {
            get { return eventCase_ == EventOneofCase.FirmwareUpdateStartedEvent ? (FirmwareUpdateStartedEvent)event_ : null; }
            set
            {
                event_ = value;
                eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.FirmwareUpdateStartedEvent;
            }
        }

        public const int FirmwareUpdateErrorEventFieldNumber = 3;
        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateErrorEvent FirmwareUpdateErrorEvent
        {
            // Same pattern as the other cases: this getter reads the value only when the error
            // case is active.
            get { return eventCase_ == EventOneofCase.FirmwareUpdateErrorEvent ? (FirmwareUpdateErrorEvent)event_ : null; }
            set
            {
                event_ = value;
                eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.FirmwareUpdateErrorEvent;
            }
        }

        public const int FirmwareUpdateCompletedEventFieldNumber = 4;
        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateCompletedEvent FirmwareUpdateCompletedEvent
        {
            get { return eventCase_ == EventOneofCase.FirmwareUpdateCompletedEvent ? (FirmwareUpdateCompletedEvent)event_ : null; }
            set
            {
                event_ = value;
                eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.FirmwareUpdateCompletedEvent;
            }
        }

        public const int FirmwareUpdateSchedulingEventFieldNumber = 5;
        [System.Diagnostics.DebuggerNonUserCode]
        public FirmwareUpdateSchedulingEvent FirmwareUpdateSchedulingEvent
        {
            // The scheduling event is read back through the same case check, so it is null
            // whenever another event is active.
            get { return eventCase_ == EventOneofCase.FirmwareUpdateSchedulingEvent ? (FirmwareUpdateSchedulingEvent)event_ : null; }
            set
            {
                event_ = value;
                eventCase_ = value == null ? EventOneofCase.None : EventOneofCase.FirmwareUpdateSchedulingEvent;
            }
        }

        /// <summary>
        /// Holds the active event as object. Only the typed getters cast it back, and they check
        /// eventCase_ first.
        /// </summary>
        private object event_;

        /// <summary>
        /// Each case number equals the field number of its property, and None (0) means no event is
        /// set.
        /// </summary>
        public enum EventOneofCase
        {
            None = 0,
            FirmwareUpdateProgressEvent = 1,
            FirmwareUpdateStartedEvent = 2,
            FirmwareUpdateErrorEvent = 3,
            FirmwareUpdateCompletedEvent = 4,
            FirmwareUpdateSchedulingEvent = 5,
        }

        private EventOneofCase eventCase_ = EventOneofCase.None;

        [System.Diagnostics.DebuggerNonUserCode]
        public EventOneofCase EventCase
        {
            // Read this before the typed getters to learn which one will return a value.
            get { return eventCase_; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void ClearEvent()
        {
            // Resets both halves of the oneof, so every getter returns null and WriteTo emits no
            // event field.
            eventCase_ = EventOneofCase.None;
            event_ = null;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as FirmwareEvent);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public bool Equals(FirmwareEvent other)
        {
            // The inactive cases read as null on both sides and pass object.Equals, so the field
            // checks differ only on the active message. EventCase is compared after that, and then
            // the unknown fields.
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (!object.Equals(FirmwareUpdateProgressEvent, other.FirmwareUpdateProgressEvent)) return false;
            if (!object.Equals(FirmwareUpdateStartedEvent, other.FirmwareUpdateStartedEvent)) return false;
            if (!object.Equals(FirmwareUpdateErrorEvent, other.FirmwareUpdateErrorEvent)) return false;
            if (!object.Equals(FirmwareUpdateCompletedEvent, other.FirmwareUpdateCompletedEvent)) return false;
            if (!object.Equals(FirmwareUpdateSchedulingEvent, other.FirmwareUpdateSchedulingEvent)) return false;
            if (EventCase != other.EventCase) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public override int GetHashCode()
        {
            // XORs the active message's hash with the case number, so an empty wrapper hashes to 1
            // ^ 0 = 1. The case number also separates wrappers whose active messages hash the same
            // but sit in different cases.
            int hash = 1;
            if (eventCase_ == EventOneofCase.FirmwareUpdateProgressEvent) hash ^= FirmwareUpdateProgressEvent.GetHashCode();
            if (eventCase_ == EventOneofCase.FirmwareUpdateStartedEvent) hash ^= FirmwareUpdateStartedEvent.GetHashCode();
            if (eventCase_ == EventOneofCase.FirmwareUpdateErrorEvent) hash ^= FirmwareUpdateErrorEvent.GetHashCode();
            if (eventCase_ == EventOneofCase.FirmwareUpdateCompletedEvent) hash ^= FirmwareUpdateCompletedEvent.GetHashCode();
            if (eventCase_ == EventOneofCase.FirmwareUpdateSchedulingEvent) hash ^= FirmwareUpdateSchedulingEvent.GetHashCode();
            hash ^= (int)eventCase_;
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void WriteTo(pb::CodedOutputStream output)
        {
            // At most one branch runs, because eventCase_ holds a single value. Each tag is (field
            // number << 3) | 2 for a length-delimited message, which gives 10, 18, 26, 34 and 42
            // for fields 1 to 5.
            if (eventCase_ == EventOneofCase.FirmwareUpdateProgressEvent)
            {
                output.WriteRawTag(10);
                output.WriteMessage(FirmwareUpdateProgressEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateStartedEvent)
            {
                output.WriteRawTag(18);
                output.WriteMessage(FirmwareUpdateStartedEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateErrorEvent)
            {
                output.WriteRawTag(26);
                output.WriteMessage(FirmwareUpdateErrorEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateCompletedEvent)
            {
                output.WriteRawTag(34);
                output.WriteMessage(FirmwareUpdateCompletedEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateSchedulingEvent)
            {
                output.WriteRawTag(42);
                output.WriteMessage(FirmwareUpdateSchedulingEvent);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public int CalculateSize()
        {
            int size = 0;
            // Matches WriteTo: one tag byte plus the length-prefixed size of the active message,
            // plus the unknown fields. Example: a scheduling event whose own size is 40 bytes adds
            // 1 + 1 + 40 = 42.
            if (eventCase_ == EventOneofCase.FirmwareUpdateProgressEvent)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirmwareUpdateProgressEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateStartedEvent)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirmwareUpdateStartedEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateErrorEvent)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirmwareUpdateErrorEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateCompletedEvent)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirmwareUpdateCompletedEvent);
            }
            if (eventCase_ == EventOneofCase.FirmwareUpdateSchedulingEvent)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirmwareUpdateSchedulingEvent);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(FirmwareEvent other)
        {
            if (other == null)
            {
                return;
            }
            // If the source has the same case active, the two messages are merged field by field.
            // If the source holds a different case, the getter here returns null, so a fresh
            // instance is created and assigned. That switches the case and drops the message this
            // wrapper held before. Example: this holds a started event and other holds an error
            // event, and afterwards this holds only the merged error event.
            switch (other.EventCase)
            {
                case EventOneofCase.FirmwareUpdateProgressEvent:
                    if (FirmwareUpdateProgressEvent == null)
                    {
                        FirmwareUpdateProgressEvent = new FirmwareUpdateProgressEvent();
                    }
                    FirmwareUpdateProgressEvent.MergeFrom(other.FirmwareUpdateProgressEvent);
                    break;
                case EventOneofCase.FirmwareUpdateStartedEvent:
                    if (FirmwareUpdateStartedEvent == null)
                    {
                        FirmwareUpdateStartedEvent = new FirmwareUpdateStartedEvent();
                    }
                    FirmwareUpdateStartedEvent.MergeFrom(other.FirmwareUpdateStartedEvent);
                    break;
                case EventOneofCase.FirmwareUpdateErrorEvent:
                    if (FirmwareUpdateErrorEvent == null)
                    {
                        FirmwareUpdateErrorEvent = new FirmwareUpdateErrorEvent();
                    }
                    FirmwareUpdateErrorEvent.MergeFrom(other.FirmwareUpdateErrorEvent);
                    break;
                case EventOneofCase.FirmwareUpdateCompletedEvent:
                    if (FirmwareUpdateCompletedEvent == null)
                    {
                        FirmwareUpdateCompletedEvent = new FirmwareUpdateCompletedEvent();
                    }
                    FirmwareUpdateCompletedEvent.MergeFrom(other.FirmwareUpdateCompletedEvent);
                    break;
                case EventOneofCase.FirmwareUpdateSchedulingEvent:
                    if (FirmwareUpdateSchedulingEvent == null)
                    {
                        FirmwareUpdateSchedulingEvent = new FirmwareUpdateSchedulingEvent();
                    }
                    FirmwareUpdateSchedulingEvent.MergeFrom(other.FirmwareUpdateSchedulingEvent);
                    break;
            }
            // Unknown fields from both wrappers are combined, whatever the event cases were.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            // Reads until ReadTag returns 0, and unrecognized tags go to the unknown field set.
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 10:
                        {
                            // A new sub-message is built, pre-filled from the current value when
                            // the same case is already active, then filled from the stream. It is
                            // assigned through the setter so eventCase_ follows. Repeated
                            // occurrences of one field therefore merge, while a different event
                            // field later in the stream replaces the earlier event, so the last
                            // case on the wire wins.
                            FirmwareUpdateProgressEvent subBuilder = new FirmwareUpdateProgressEvent();
                            if (eventCase_ == EventOneofCase.FirmwareUpdateProgressEvent)
                            {
                                subBuilder.MergeFrom(FirmwareUpdateProgressEvent);
                            }
                            input.ReadMessage(subBuilder);
                            FirmwareUpdateProgressEvent = subBuilder;
                            break;
                        }
                    case 18:
                        {
                            FirmwareUpdateStartedEvent subBuilder = new FirmwareUpdateStartedEvent();
                            if (eventCase_ == EventOneofCase.FirmwareUpdateStartedEvent)
                            {
                                subBuilder.MergeFrom(FirmwareUpdateStartedEvent);
                            }
                            input.ReadMessage(subBuilder);
                            FirmwareUpdateStartedEvent = subBuilder;
                            break;
                        }
                    case 26:
                        {
                            FirmwareUpdateErrorEvent subBuilder = new FirmwareUpdateErrorEvent();
                            if (eventCase_ == EventOneofCase.FirmwareUpdateErrorEvent)
                            {
                                subBuilder.MergeFrom(FirmwareUpdateErrorEvent);
                            }
                            input.ReadMessage(subBuilder);
                            FirmwareUpdateErrorEvent = subBuilder;
                            break;
                        }
                    case 34:
                        {
                            FirmwareUpdateCompletedEvent subBuilder = new FirmwareUpdateCompletedEvent();
                            if (eventCase_ == EventOneofCase.FirmwareUpdateCompletedEvent)
                            {
                                subBuilder.MergeFrom(FirmwareUpdateCompletedEvent);
                            }
                            input.ReadMessage(subBuilder);
                            FirmwareUpdateCompletedEvent = subBuilder;
                            break;
                        }
                    case 42:
                        {
                            // Same steps for the scheduling event. ReadMessage reads its length
                            // prefix and then fills it through its own
                            // MergeFrom(CodedInputStream), defined above.
                            FirmwareUpdateSchedulingEvent subBuilder = new FirmwareUpdateSchedulingEvent();
                            if (eventCase_ == EventOneofCase.FirmwareUpdateSchedulingEvent)
                            {
                                subBuilder.MergeFrom(FirmwareUpdateSchedulingEvent);
                            }
                            input.ReadMessage(subBuilder);
                            FirmwareUpdateSchedulingEvent = subBuilder;
                            break;
                        }
                }
            }
        }
    }
}
