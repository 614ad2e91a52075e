/*
 * Serializes device request objects to BSON and reads BSON back into response objects, using
 * Newtonsoft.Json. A caller sets CloudBson.stream before calling bsonSerialize, which writes to
 * that stored stream. bsonDeserialize reads from a stream passed to it and leaves the stored one
 * alone. The other classes are plain property bags: each public property name, or the name given
 * by a JsonProperty attribute, becomes a BSON key, so renaming a property changes the wire format.
 * DeviceRequest and DeviceResponse nest the status, action, application and file-listing classes,
 * and the ...21 and ...2 subclasses add fields or hide base properties under distinct keys such as
 * AppRequest2, App21, Dev21, Cmd21 and File2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace Crestron.Net.Utils.Http.Client.FITC
{
    /// <summary>
    /// Holds one target stream for bsonSerialize. Nothing here creates, positions, flushes or
    /// closes that stream, so the caller owns its lifetime and decides where writing begins.
    /// </summary>
    public class CloudBson
    {
        /// <summary>
        /// Stays null until the stream property is assigned. bsonSerialize hands it directly to the
        /// BsonWriter, so it must be set first.
        /// </summary>
        System.IO.Stream m_stream;


        /// <summary>
        /// Leaves m_stream unset, so a caller must assign stream before the first bsonSerialize
        /// call.
        /// </summary>
        public CloudBson()
        {

        }

        /// <summary>
        /// Setting this changes where later bsonSerialize calls write. bsonDeserialize never reads
        /// it and takes its own stream argument instead.
        /// </summary>
        public System.IO.Stream stream
        {
            get { return m_stream; }
            set { m_stream = value; }
        }
        /// <summary>
        /// This function will serialize passed device request into the stream
        /// </summary>
        /// <typeparam name="T">device request from DeviceRequest base  </typeparam>
        public bool bsonSerialize<T>(T value) where T:DeviceRequest
        {
            // Becomes true only if Serialize returns without throwing. The caller uses this flag
            // as the sole success signal.
            bool ret = false;
            // A new serializer with default settings is built on each call, so no state carries
            // from one call to the next. By default, null properties are written as BSON nulls
            // rather than skipped.
            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            // The writer is created outside the try block, so an exception thrown while building
            // it reaches the caller instead of producing a false return.
            Newtonsoft.Json.Bson.BsonWriter pWriter = new Newtonsoft.Json.Bson.BsonWriter(m_stream);
            try
            {
                // Serialize takes the value as object and uses its runtime type. Passing a
                // DeviceRequest21 therefore also writes its extra keys, such as AppRequest2 and
                // App21, even though T is only constrained to DeviceRequest.
                serializer.Serialize(pWriter, value);
                ret = true;
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so callers learn of the failure only
                // through the false return value.
                DbgTrace.TraceError("Exception Error= {0}", e.ToString());
            }
            return ret;
        }
        /// <summary>
        /// This function desealize passed stream pointer into passed object reference
        /// </summary>
        /// <typeparam name="T">response type to deserialize</typeparam>
        /// <param name="stream">pointer to region containing deseraized cloud response</param>
        /// <param name="obj">object containing response class passed by refrence</param>
        public bool bsonDeserialize<T>(System.IO.Stream stream, out T obj)
        {
            // An out parameter must be assigned on every path. Setting it first means a failed
            // read hands back default(T), which is null for the response classes, so callers must
            // check the bool before using obj.
            obj = default(T);// set default following pass by reference
            bool ret = false;

            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            // Reading starts at the stream's current position, so the caller must rewind or
            // position the stream on the start of the document. Like the writer above, the reader
            // is built outside the try block.
            Newtonsoft.Json.Bson.BsonReader pReader = new Newtonsoft.Json.Bson.BsonReader(stream);
            try
            {
                // The serializer creates a T with its constructor, then sets only the properties
                // whose keys are present. For example, a DeviceResponse document with no Message
                // key keeps Message as string.Empty. With default settings, keys that match no
                // property are ignored.
                obj = serializer.Deserialize<T>(pReader);
                ret = true;
            }
            catch (Exception e)
            {
                DbgTrace.TraceError("Exception Error= {0}", e.ToString());
            }
            return ret;
        }
    }

    /// <summary>
    /// This is the request model written by bsonSerialize, and each public property is written
    /// under its own name. ID and Key have no initializer, so they are written as null unless set.
    /// The other strings start empty and the nested objects are created up front.
    /// </summary>
    [System.SerializableAttribute()]
    public class DeviceRequest
    {

        /// <summary>
        /// Has no initializer, so a request built without setting ID carries a null ID.
        /// </summary>
        private string idField;

        private uint schemaVersionField;

        private RequestTypeEnum requestTypeField;

        private string devKeyField;

        private DeviceClassEnum typeField;

        private VendorIdEnum makeField;

        private string modelField = "";

        private string fWVersionField = "";

        private string fWDateField = "";

        private string lastBootField = "";

        private string lastBootReasonField = "";

        private string hostNameField = "";

        /// <summary>
        /// Status, Slv and AppRequest are created with the request, so a fresh request serializes
        /// full sub-documents and callers can set values such as Status.Res without allocating
        /// first.
        /// </summary>
        private DeviceRequestResponseStatus responseStatusField = new DeviceRequestResponseStatus();

        private DeviceRequestSlaveMode slaveModeField = new DeviceRequestSlaveMode();

        private DeviceRequestAppRequest appRequestField = new DeviceRequestAppRequest();

        /// <summary>
        /// Starts empty, so an unpopulated request writes an empty array under App. Assigning null
        /// through the setter would write null instead.
        /// </summary>
        private List<DeviceRequestApplication> applicationField = new List<DeviceRequestApplication>();


        public string ID
        {
            get { return idField; }
            set { idField = value; }
        }
        public uint SchemaVersion
        {
            get { return schemaVersionField; }
            set { schemaVersionField = value; }
        }

        public RequestTypeEnum RequestType
        {
            get { return requestTypeField; }
            set { requestTypeField = value; }
        }

        /// <summary>
        /// Unlike DeviceResponse.Key, this backing field starts null rather than empty.
        /// </summary>
        public string Key
        {
            get { return devKeyField; }
            set { devKeyField = value; }
        }

        /// <summary>
        /// Cls, Vid, Did, Ver and Build read fields whose names differ from the property names.
        /// Only the property name matters for the BSON key, so renaming a backing field is harmless
        /// but renaming a property is not.
        /// </summary>
        public DeviceClassEnum Cls
        {
            get { return typeField; }
            set { typeField = value; }
        }


        public VendorIdEnum Vid
        {
            get { return makeField; }
            set { makeField = value; }
        }

        public string Did
        {
            get { return modelField; }
            set { modelField = value; }
        }

        public string Ver
        {
            get { return fWVersionField; }
            set { fWVersionField = value; }
        }

        public string Build
        {
            get { return fWDateField; }
            set { fWDateField = value; }
        }

        public string Boot
        {
            get { return lastBootField; }
            set { lastBootField = value; }
        }

        public string BootReason
        {
            get { return lastBootReasonField; }
            set { lastBootReasonField = value; }
        }

        public string HostName
        {
            get { return hostNameField; }
            set { hostNameField = value; }
        }
        public DeviceRequestResponseStatus Status
        {
            get { return responseStatusField; }
            set { responseStatusField = value; }
        }
        public DeviceRequestSlaveMode Slv
        {
            get { return slaveModeField; }
            set { slaveModeField = value; }
        }
        public DeviceRequestAppRequest AppRequest
        {
            get { return appRequestField; }
            set { appRequestField = value; }
        }
        /// <summary>
        /// DeviceRequest21 hides this list with its own App property. Code that sees the object as
        /// DeviceRequest reaches this base list, not the App21 list.
        /// </summary>
        public List<DeviceRequestApplication> App
        {
            get { return applicationField; }
            set { applicationField = value; }
        }
    }

    /// <summary>
    /// Nested under DeviceRequest.AppRequest. Cmd and Flags start at their enum's zero value,
    /// FileSize and RequestId start at 0, and the three strings start empty.
    /// </summary>
    [System.SerializableAttribute()]
    public class DeviceRequestAppRequest
    {

        private AppRequestEnum cmdField;

        private string tagNameField = "";

        private AppRequestFlagsEnum flagsField;

        private string fileNameField = "";

        /// <summary>
        /// This is a ulong and is kept separate from the UInt64 FileSize in
        /// DeviceResponseActionCmd. The two are the same type and can be copied between each other
        /// without conversion.
        /// </summary>
        private ulong fileSizeField;

        private uint requestIdField;

        private string fileIndexField = "";
        public AppRequestEnum Cmd
        {
            get { return cmdField; }
            set { cmdField = value; }
        }
        public string TagName
        {
            get { return tagNameField; }
            set { tagNameField = value; }
        }
        public AppRequestFlagsEnum Flags
        {
            get { return flagsField; }
            set { flagsField = value; }
        }
        public string FileName
        {
            get { return fileNameField; }
            set { fileNameField = value; }
        }
        public ulong FileSize
        {
            get { return fileSizeField; }
            set { fileSizeField = value; }
        }
        public uint RequestId
        {
            get { return requestIdField; }
            set { requestIdField = value; }
        }
        public string FileIndex
        {
            get { return fileIndexField; }
            set { fileIndexField = value; }
        }
    }

    /// <summary>
    /// One entry in DeviceRequest.App. All its strings start null, and its numeric fields start at
    /// 0, until a caller fills them.
    /// </summary>
    [System.SerializableAttribute()]
    public class DeviceRequestApplication
    {

        private uint slotField;

        private string nameField;

        private CLOUD_APP_STATUS stateField;

        private uint countField;

        private uint regCountField;

        private uint pauseCountField;

        private string filenameField;

        private string bootDirectoryField;

        private string archiveNameField;

        private string versionField;

        private string compiledField;

        /// <summary>
        /// Starts as an empty list, so an application with no devices still writes an empty array.
        /// DeviceRequestApplication21 hides it with a list written under Dev21.
        /// </summary>
        private List<DeviceRequestApplicationDevice> deviceField = new List<DeviceRequestApplicationDevice>();
      
        public uint Slot
        {
            get { return slotField; }
            set { slotField = value; }
        }
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }
        public CLOUD_APP_STATUS State
        {
            get { return stateField; }
            set { stateField = value; }
        }
        /// <summary>
        /// Num, NumR and NumP are independent counters. Nothing here relates them to each other or
        /// to the size of Device.
        /// </summary>
        public uint Num
        {
            get { return countField; }
            set { countField = value; }
        }
        public uint NumR
        {
            get { return regCountField; }
            set { regCountField = value; }
        }
        public uint NumP
        {
            get { return pauseCountField; }
            set { pauseCountField = value; }
        }
        public string File
        {
            get { return filenameField; }
            set { filenameField = value; }
        }
        public string BootDir
        {
            get { return bootDirectoryField; }
            set { bootDirectoryField = value; }
        }
        public string Arch
        {
            get { return archiveNameField; }
            set { archiveNameField = value; }
        }
        public string Ver
        {
            get { return versionField; }
            set { versionField = value; }
        }
        public string Comp
        {
            get { return compiledField; }
            set { compiledField = value; }
        }
        public List<DeviceRequestApplicationDevice> Device
        {
            get { return deviceField; }
            set { deviceField = value; }
        }
    }

    /// <summary>
    /// Status block carried in DeviceRequest.Status. QoS and Act are created here, so a new request
    /// always writes both sub-documents.
    /// </summary>
    [System.SerializableAttribute()]
    public class DeviceRequestResponseStatus
    {

        private SUBSCRIPTIONMASK_ENUM subscriptionField;

        private DeviceRequestResponseStatusQoS qoSField = new DeviceRequestResponseStatusQoS();

        private ulong responseIdField;

        private ActionTypeStstusEnum actionTypeField;

        private DeviceRequestResponseActionStatus actField = new DeviceRequestResponseActionStatus();

        /// <summary>
        /// Defaults to RegistrationFailure, so a request whose status result was never assigned
        /// reports that value rather than the enum's zero value.
        /// </summary>
        private DeviceResponseStatusEnum m_Res = DeviceResponseStatusEnum.RegistrationFailure;

        private string statusDescriptionField = "";

        public SUBSCRIPTIONMASK_ENUM Sub
        {
            get { return subscriptionField; }
            set { subscriptionField = value; }
        }

        public DeviceRequestResponseStatusQoS QoS
        {
            get { return qoSField; }
            set { qoSField = value; }
        }

        public ulong MsgId
        {
            get { return responseIdField; }
            set { responseIdField = value; }
        }

        public ActionTypeStstusEnum ActType
        {
            get { return actionTypeField; }
            set { actionTypeField = value; }
        }

        public DeviceRequestResponseActionStatus Act
        {
            get { return actField; }
            set { actField = value; }
        }

        public DeviceResponseStatusEnum Res
        {
            get { return m_Res; }
            set { m_Res = value; }
        }

        public string StatusDescription
        {
            get { return statusDescriptionField; }
            set { statusDescriptionField = value; }
        }
    }

    /// <summary>
    /// Every string here starts null and TxR starts at 0. A freshly created QoS block therefore
    /// writes three null values and a zero.
    /// </summary>
    [System.SerializableAttribute()]
    public class DeviceRequestResponseStatusQoS
    {

        private uint txRetriesField;

        private string txDateField;

        private string txErrField;

        private string rxDateField;

 
        public uint TxR
        {
            get { return txRetriesField; }
            set { txRetriesField = value; }
        }

        public string TxD
        {
            get { return txDateField; }
            set { txDateField = value; }
        }

        public string TxE
        {
            get { return txErrField; }
            set { txErrField = value; }
        }

        public string RxD
        {
            get { return rxDateField; }
            set { rxDateField = value; }
        }


    }

    /// <summary>
    /// Action report nested in DeviceRequestResponseStatus.Act. Tag and Url start empty, while the
    /// numeric and enum fields start at zero.
    /// </summary>
    [System.SerializableAttribute()]
    public class DeviceRequestResponseActionStatus
    {

        private uint slotField;

        private ulong msgIdField;

        private DeviceActionCommandEnum actionTypeField;

        private string fileTagField  = "";

        private uint requestIdField;

        private string urlField =  "";

        private ActionStatusEnum actionStatusField;

        public uint Slot
        {
            get { return slotField; }
            set { slotField = value; }
        }

        public ulong MsgId
        {
            get { return msgIdField; }
            set { msgIdField = value; }
        }

        public DeviceActionCommandEnum Cmd
        {
            get { return actionTypeField; }
            set { actionTypeField = value; }
        }

        public string Tag
        {
            get { return fileTagField; }
            set { fileTagField = value; }
        }

        public uint ReqId
        {
            get { return requestIdField; }
            set { requestIdField = value; }
        }

        public string Url
        {
            get { return urlField; }
            set { urlField = value; }
        }

        public ActionStatusEnum Status
        {
            get { return actionStatusField; }
            set { actionStatusField = value; }
        }
    }

    /// <summary>
    /// One device under an application entry. Its strings start null, and its Type property reads
    /// modelField, so the key written is Type.
    /// </summary>
    [System.SerializableAttribute()]
    public class DeviceRequestApplicationDevice
    {

        private uint deviceIdField;

        private eCloudTransportSpecificType transportTypeField;

        private string nameField;

        private string modelField;

        private string descriptionField;

        private CLOUD_APP_DEVICE_STATE statusField;

        private uint countField;

        public uint Id
        {
            get { return deviceIdField; }
            set { deviceIdField = value; }
        }
        public eCloudTransportSpecificType Xpt
        {
            get { return transportTypeField; }
            set { transportTypeField = value; }
        }
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }
        public string Type
        {
            get { return modelField; }
            set { modelField = value; }
        }
        public string Desc
        {
            get { return descriptionField; }
            set { descriptionField = value; }
        }
        /// <summary>
        /// This State-style value uses CLOUD_APP_DEVICE_STATE and starts at that enum's zero value.
        /// </summary>
        public CLOUD_APP_DEVICE_STATE Status
        {
            get { return statusField; }
            set { statusField = value; }
        }
        public uint Num
        {
            get { return countField; }
            set { countField = value; }
        }
    }

    /// <summary>
    /// Nested under DeviceRequest.Slv. It starts with Status set to SLAVE_ONLINE rather than the
    /// enum's zero value, and with an empty Host.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceRequestSlaveMode
    {

        private CLOUD_APP_SLAVE_STATE statusField = CLOUD_APP_SLAVE_STATE.SLAVE_ONLINE;

        private uint countField;

        private uint ipIdField;

        private string hostField = "";

        public CLOUD_APP_SLAVE_STATE Status
        {
            get { return statusField; }
            set { statusField = value; }
        }

        public uint Num
        {
            get { return countField; }
            set { countField = value; }
        }

        public uint IpId
        {
            get { return ipIdField; }
            set { ipIdField = value; }
        }

        public string Host
        {
            get { return hostField; }
            set { hostField = value; }
        }
    }

    /// <summary>
    /// Target type for bsonDeserialize. Key and Message start as empty strings, and Reg, Cmd and
    /// File are pre-created, so a document that lacks those keys still leaves them non-null. An
    /// explicit null value in the data replaces them with null.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponse
    {
        private string devKeyField = string.Empty;

        private ulong responseIdField;

        private uint schemaVersionField;

        /// <summary>
        /// ResponseType and Status have no initializer and keep their enum's zero value when the
        /// incoming document lacks them.
        /// </summary>
        private ResponseTypeEnum responseTypeField;

        private DeviceResponseStatusEnum statusField;

        private string messageField = string.Empty;

        private DeviceResponseReconnectRegistrar registrarField = new DeviceResponseReconnectRegistrar();

        private DeviceResponseAction actionField = new DeviceResponseAction();

        private DeviceResponseFileListing fileList = new DeviceResponseFileListing();

        public ulong MsgId
        {
            get { return responseIdField; }
            set { responseIdField = value; }
        }
        public uint SchemaVersion
        {
            get { return schemaVersionField; }
            set { schemaVersionField = value; }
        }

        public ResponseTypeEnum ResponseType
        {
            get { return responseTypeField; }
            set { responseTypeField = value; }
        }

        public string Key
        {
            get { return devKeyField; }
            set { devKeyField = value; }
        }

        public DeviceResponseStatusEnum Status
        {
            get { return statusField; }
            set { statusField = value; }
        }

        public string Message
        {
            get { return messageField; }
            set { messageField = value; }
        }

        public DeviceResponseReconnectRegistrar Reg
        {
            get { return registrarField; }
            set { registrarField = value; }
        }

        public DeviceResponseAction Cmd
        {
            get { return actionField; }
            set { actionField = value; }
        }
        public DeviceResponseFileListing File
        {
            get { return fileList; }
            set { fileList = value; }
        }
    }
    /// <summary>
    /// Response instructions held in DeviceResponse.Cmd. Reboot, AllData and ReportAll default to
    /// false, so they are only true when the document sets them.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponseAction
    {
        private List<DeviceResponseActionCmd> fileActionField = new List<DeviceResponseActionCmd>();

        private bool rebootField;

        private bool allDataField;

        private bool reportAllField;

        public bool Reboot
        {
            get { return rebootField; }
            set { rebootField = value; }
        }
        public bool AllData
        {
            get { return allDataField; }
            set { allDataField = value; }
        }
        public bool ReportAll
        {
            get { return reportAllField; }
            set { reportAllField = value; }
        } 
        /// <summary>
        /// DeviceResponseAction2 hides this list with its File2 list. Which list a caller sees
        /// depends on the static type it holds.
        /// </summary>
        public List<DeviceResponseActionCmd> File
        {
            get { return fileActionField; }
            set { fileActionField = value; }
        }
    }

    /// <summary>
    /// One file command in DeviceResponseAction.File. Its strings start null, so fields the
    /// document omits must be null-checked.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponseActionCmd
    {

        private DeviceActionCommandEnum cmdField;

        private uint programField;

        private string pathField;

        private string fileTagField;

        private AppRequestFlagsEnum flagsField;

        private string fileNameField;

        private UInt64 fileSizeField;

        private uint requestIdField;

        public DeviceActionCommandEnum Cmd
        {
            get { return cmdField; }
            set { cmdField = value; }
        }

        public uint Prog
        {
            get { return programField; }
            set { programField = value; }
        }

        public string Path
        {
            get { return pathField; }
            set { pathField = value; }
        }

        public string Tag
        {
            get { return fileTagField; }
            set { fileTagField = value; }
        }

        public AppRequestFlagsEnum Flags
        {
            get { return flagsField; }
            set { flagsField = value; }
        }

        public string Name
        {
            get { return fileNameField; }
            set { fileNameField = value; }
        }

        public UInt64 FileSize
        {
            get { return fileSizeField; }
            set { fileSizeField = value; }
        }

        public uint RequestId
        {
            get { return requestIdField; }
            set { requestIdField = value; }
        }

    }


    /// <summary>
    /// Holds a file listing. AppListCount is stored separately from List, and nothing here keeps it
    /// equal to List.Count, so the two can disagree.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponseFileListing
    {

        private List<AppListentry> listField = new List<AppListentry>();

        private uint appListCountField;

        private string tagField;

        private uint requestIdField;
        public uint AppListCount
        {
            get { return appListCountField; }
            set { appListCountField = value; }
        }

        public string Tag
        {
            get { return tagField; }
            set { tagField = value; }
        }

        public uint RequestId
        {
            get { return requestIdField; }
            set { requestIdField = value; }
        }
        public List<AppListentry> List
        {
            get { return listField; }
            set { listField = value; }
        }
    }

    /// <summary>
    /// One listed file. Index and DateTime are kept as strings, not parsed, so any formatting or
    /// ordering is left to the code that reads them.
    /// </summary>
    [SerializableAttribute()]
    public class AppListentry
    {

        private string fileNameField;

        private string indexField;

        private string dateTimeField;

        public string FileName
        {
            get { return fileNameField; }
            set { fileNameField = value; }
        }

        public string Index
        {
            get { return indexField; }
            set { indexField = value; }
        }

        public string DateTime
        {
            get { return dateTimeField; }
            set { dateTimeField = value; }
        }
    }

    /// <summary>
    /// Reconnect data under DeviceResponse.Reg. Int is a uint that starts at 0, and both URLs start
    /// null until the document supplies them.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponseReconnectRegistrar
    {

        private uint intervalField;

        private SUBSCRIPTIONMASK_ENUM subscriptionField;

        private string  defaultUrlField;

        private string redirectUrlField;

        public uint Int
        {
            get { return intervalField; }
            set { intervalField = value; }
        }
        public SUBSCRIPTIONMASK_ENUM Subscription
        {
            get { return subscriptionField; }
            set { subscriptionField = value; }
        }

        public string DefUrl
        {
            get { return defaultUrlField; }
            set { defaultUrlField = value; }
        }

        public string RedUrl
        {
            get { return redirectUrlField; }
            set { redirectUrlField = value; }
        }
    }

    /// <summary>
    /// Extends DeviceRequest with hiding properties whose JsonProperty names give them keys
    /// distinct from the base AppRequest and App. Passing one to bsonSerialize writes those extra
    /// keys.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceRequest21 : DeviceRequest
    {
        DeviceRequestAppRequest21 appField = new DeviceRequestAppRequest21();


        private List<DeviceRequestApplication21> applicationField21 = new List<DeviceRequestApplication21>();

        /// <summary>
        /// Written as AppRequest2. This property hides the base AppRequest, so setting it through a
        /// DeviceRequest reference changes the base object, not this one.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "AppRequest2")]
        public DeviceRequestAppRequest21 AppRequest
        {
            get { return appField; }
            set { appField = value; }
        }

        /// <summary>
        /// Written as App21, and it holds DeviceRequestApplication21 entries. The base App list
        /// stays a separate, independent list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "App21")]
        public List<DeviceRequestApplication21> App
        {
            get { return applicationField21; }
            set { applicationField21 = value; }
        }
    }

    /// <summary>
    /// Adds Slot and a byte message to the base application request while keeping every base
    /// property and key.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceRequestAppRequest21 : DeviceRequestAppRequest
    {

        /// <summary>
        /// A List&lt;byte&gt; is written as an array of numbers, one element per byte, rather than
        /// as a BSON binary value.
        /// </summary>
        private List<byte>  messageField = new  List<byte>();

        private uint slotField;

        public uint Slot
        {
            get { return slotField; }
            set { slotField = value; }
        }

        public List<byte> UserDefinedMessage
        {
            get { return messageField; }
            set { messageField = value; }
        }
    }

    /// <summary>
    /// Adds the RVIName and RVIDate strings, both starting empty, and a device list of the
    /// gateway-ready type.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceRequestApplication21: DeviceRequestApplication
    {

        private string RVINameField = "";

        private string RVIDateField = "";

        private List <GatewayreadyRequestApplicationDevice> deviceField = new  List<GatewayreadyRequestApplicationDevice>();

        public string RVIName
        {
            get { return RVINameField; }
            set { RVINameField = value; }
        }

        public string RVIDate
        {
            get { return RVIDateField; }
            set { RVIDateField = value; }
        }
        /// <summary>
        /// Written as Dev21 and separate from the base Device list, which also remains on the
        /// object.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Dev21" )]
        public List<GatewayreadyRequestApplicationDevice> Device
        {
            get { return deviceField; }
            set { deviceField = value; }
        }
    }

    /// <summary>
    /// Extends the application device with the Proj and Comp strings, both starting null.
    /// </summary>
    [SerializableAttribute()]
    public class GatewayreadyRequestApplicationDevice  : DeviceRequestApplicationDevice
    {
        private string projectNameField;

        private string compiledField;

        public string  Proj
        {
            get { return projectNameField; }
            set { projectNameField = value; }
        }
        public string Comp
        {
            get { return compiledField; }
            set { compiledField = value; }
        }
    }
    /// <summary>
    /// One server entry in DeviceResponse21.GroupServers. Host starts empty, Port starts at 0 and
    /// Secure starts as NOT_SECURE. Attributes has no initializer and stays null unless the data
    /// supplies it.
    /// </summary>
    public class GroupServer
    {
        private string hostField = "";

        private uint portField;

        private CLOUD_FITC_SCEURE secureField = CLOUD_FITC_SCEURE.NOT_SECURE;

        private ServerAttributes serverAttributesField;

        public string Host
        {
            get
            { return hostField; }
            set
            { hostField = value; }
        }
        public uint Port
        {
            get
            { return portField; }
            set
            { portField = value; }
        }
        public CLOUD_FITC_SCEURE Secure
        {
            get
            { return secureField; }
            set
            { secureField = value; }
        }

        public ServerAttributes Attributes
        {
            get
            { return serverAttributesField; }
            set
            { serverAttributesField = value; }
        }
    }

    /// <summary>
    /// Extends DeviceResponse with a Cmd21 action block, group servers, a device number and dealer
    /// strings. Deserialize into this type to receive those keys.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponse21 : DeviceResponse
    {
        private DeviceResponseAction2 actionField21 = new DeviceResponseAction2();

        private List<GroupServer> groupField = new List<GroupServer>();

        private uint deviceIdField;

        private List<String> dealerInfoField = new List<string>();

        /// <summary>
        /// The new modifier hides DeviceResponse.Cmd. Code that holds a DeviceResponse reference
        /// reads the base DeviceResponseAction, not this DeviceResponseAction2 filled from Cmd21.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Cmd21")]
        public new DeviceResponseAction2 Cmd
        {
            get { return actionField21; }
            set { actionField21 = value; }
        }

        public List<GroupServer> GroupServers
        {
            get { return groupField; }
            set { groupField = value; }
        }
        /// <summary>
        /// devId is a uint that stays 0 when the document does not carry it.
        /// </summary>
        public uint devId
        {
            get { return deviceIdField; }
            set { deviceIdField = value; }
        }
        /// <summary>
        /// Starts as an empty list, so callers can enumerate it without a null check unless the
        /// data sets it to null.
        /// </summary>
        public List<String> DealerInfo
        {
            get { return dealerInfoField; }
            set { dealerInfoField = value; }
        }
    }

    /// <summary>
    /// A host, port and security setting with the same defaults as GroupServer: empty host, port 0
    /// and NOT_SECURE.
    /// </summary>
    public class FITC
    {
        private string hostField = "";

        private uint portField;

        private CLOUD_FITC_SCEURE secureField = CLOUD_FITC_SCEURE.NOT_SECURE;

        public FITC() { }
        public string Host
        {
            get
            {  return hostField;  }
            set
            { hostField = value; }
        }
        public uint Port
        {
            get
            { return portField; }
            set
            { portField = value; }
        }
        public CLOUD_FITC_SCEURE Secure
        {
            get
            { return secureField; }
            set
            { secureField = value; }
        }
    }

    /// <summary>
    /// Adds a File2 command list and a Con list of connection commands, while inheriting the
    /// Reboot, AllData and ReportAll flags.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponseAction2 : DeviceResponseAction
    {

        private List<DeviceResponseActionCmd2> fileActionField = new List<DeviceResponseActionCmd2>();

        private List<FitcConnections> fitcActionField = new List<FitcConnections>();

        /// <summary>
        /// Hides the base File list under the key File2. Each list is filled only from its own key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "File2")]
        public new List<DeviceResponseActionCmd2> File
        {
            get { return fileActionField; }
            set { fileActionField = value; }
        }
        /// <summary>
        /// Connection commands, each with an AppID and a target host, port and security setting.
        /// The list starts empty.
        /// </summary>
        public List<FitcConnections> Con
        {
            get { return fitcActionField; }
            set { fitcActionField = value; }
        }
    }

    /// <summary>
    /// Adds a per-command byte message. The field initializer runs at construction even though the
    /// field is declared after the property.
    /// </summary>
    [SerializableAttribute()]
    public class DeviceResponseActionCmd2 : DeviceResponseActionCmd
    {

        public List<byte> AppMessage
        {
            get { return appMessageField; }
            set { appMessageField = value; }
        }

        private List<byte> appMessageField = new List<byte>();
    }

    /// <summary>
    /// One connection instruction in DeviceResponseAction2.Con. Cmd and AppID start at zero, Host
    /// starts empty and Secure starts as NOT_SECURE.
    /// </summary>
    public class FitcConnections
    {

        private DeviceFITCConnectionCommandEnum cmdField;

        private uint appIdField;

        private string hostField = "";

        private uint portField;

        private CLOUD_FITC_SCEURE secureField = CLOUD_FITC_SCEURE.NOT_SECURE;

        public DeviceFITCConnectionCommandEnum Cmd
        {
            get
            { return cmdField; }
            set
            { cmdField = value; }
        }
        public uint AppID
        {
            get
            { return appIdField; }
            set
            { appIdField = value; }
        }

        public string Host
        {
            get
            { return hostField; }
            set
            { hostField = value; }
        }
        public uint Port
        {
            get
            { return portField; }
            set
            { portField = value; }
        }
        public CLOUD_FITC_SCEURE Secure
        {
            get
            { return secureField; }
            set
            { secureField = value; }
        }
    }
}
