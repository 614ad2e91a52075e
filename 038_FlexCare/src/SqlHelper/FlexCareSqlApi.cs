/*
 * Calls a remote REST API over HTTP, signing each post through an HMAC client created from the
 * calling device's serial number, MAC address and model number serialized as JSON. A connectivity
 * probe reads a fixed route, while the two search posts and the activation post send a request
 * body and inspect the reply. Request bodies are plain data objects, usually assembled by the two
 * builder methods from device details and a previously fetched ZTrackShip row. A reply whose text
 * contains "ErrorMessage" is logged and yields null; any other reply is mapped into a list of
 * ZTrackShip rows inside a JsonConnectionData. Marking that result successful also clears the
 * shared GlobalVars.Instance.SqlConnectError flag.
 */
using FlexCare.ErrorHandling;
using FlexCare.Helpers;
using HmacAuthentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace FlexCare.SqlHelper
{
    /// <summary>
    /// Each post method assigns a new HMAC client to the instance field before using it, so the
    /// field only ever holds the client of the most recent call on this instance.
    /// </summary>
    public class SqlRestApi
    {
        /// <summary>
        /// Cached shared instance that supplies BaseUrl for every request and the ErrorLog that
        /// every failure path writes to.
        /// </summary>
        private static GlobalVars GV = GlobalVars.Instance;
        IHmacHttpClient _hmacClient;

        /// <summary>
        /// Checks if connection is available to Sql Api server.
        /// </summary>
        public static bool HttpValid()
        {
            // Only a reply containing the marker text counts as a reachable API. Every failure,
            // including a thrown exception, returns false rather than propagating.
            try
            {
                HttpWebRequest request;
                HttpWebResponse response = null;

                // String key test different from {deserial} result in invalid response, but valid connection.
                Uri orginalUri = new Uri($"{GlobalVars.Instance.BaseUrl}/api/null");
                // The probe targets BaseUrl plus "/api/null". Only the body text decides the
                // result, not the content of the reply.
                request = (HttpWebRequest)WebRequest.Create(orginalUri);
                request.Method = "GET";
                request.KeepAlive = true;
                // GetResponse throws WebException on a non-success status code, and the catch
                // below turns that into false, so only a success-status body is ever read.
                response = (HttpWebResponse)request.GetResponse();

                // Verify valid sql api connection
                string Res = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // The check is a case-sensitive substring match anywhere in the body, so
                // "timestamp" in lower case would not count.
                if (Res.Contains("TimeStamp"))
                {
                    return true;
                }

                // A success-status reply without the marker, including an empty body, is treated
                // as not connected.
                return false;
            }
            catch (WebException webEx)
            {
                // The WebException catch must stay ahead of the general one, since C# rejects a
                // catch clause that an earlier clause already covers.
                GV.ErrorLog.Add(new Exception("HttpValid check WebException", webEx), "HttpValid WebException");
                EventLogger.GenerateEvent(webEx, "HttpValid WebException");
                Console.WriteLine("HttpValid WebException - " + webEx.Message);
                return false;
            }
            catch (Exception ex)
            {
                GV.ErrorLog.Add(new Exception("HttpValid check Exception", ex), "HttpValid Exception");
                EventLogger.GenerateEvent(ex, "HttpValid Exception");
                Console.WriteLine("HttpValid Exception - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Perform an Api request to search Sql database
        /// </summary>
        /// <returns>Record set of returned database rows including validation details</returns>
        public async Task<JsonConnectionData> HttpPost(SqlRestSearchType searchCondition, BaseModelInfo uceDevice, List<string> serialNos = null, string assySerial = null, string subscriptionId = null)
        {
            try
            {
                // Starts with Success false and DataSet null. It is returned unchanged only
                // through the success branch, which fills both.
                JsonConnectionData connData = new JsonConnectionData();
                // Device identity travels as a JSON string handed to the HMAC client, separate
                // from the request body.
                UcEngineModelInfo uce_info = new UcEngineModelInfo
                {
                    SerialNo = uceDevice.SerialNumber,
                    MacAddress = uceDevice.MacAddress,
                    MaterialNo = uceDevice.ModelNumber
                };
                
                string uce = JsonConvert.SerializeObject(uce_info);

                // A null or empty serial list both become a null Serial. Assembly and subscription
                // objects are created only for non-null arguments, so an empty string still
                // produces an object. CustomerInfo is always left null in this overload.
                JsonPostBody PostBody = new JsonPostBody
                {
                    Serial = (serialNos?.Count > 0) ? serialNos : null,
                    AssemblyInfo = (assySerial == null) ? null : new JsonAssyInfo { Serial = assySerial },
                    SubscriptionInfo = (subscriptionId == null) ? null : new JsonSubInfo { Id = subscriptionId }
                };

                _hmacClient = new HmacHttpClient(GV.BaseUrl, uce);
                // The search condition's string form is interpolated into the route, so its text
                // must match a route on the server.
                string requestUri = $"api/{searchCondition}";
                string jsonData = JsonConvert.SerializeObject(PostBody);
                // Round-tripping the body through text with the non-generic DeserializeObject
                // yields a JSON token tree. That tree is what gets passed as the dynamic body,
                // with null properties kept as JSON nulls under default settings.
                dynamic jsonBody = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(PostBody));
                dynamic response = await _hmacClient.Post<dynamic>(requestUri, jsonBody);

                // The dynamic reply is turned back into text only so it can be searched for the
                // error key.
                string jsonResponse = JsonConvert.SerializeObject(response);
                // Any occurrence of the text counts, whether it appears as a key or inside a
                // value, and sends the reply down the error branch.
                if (jsonResponse.Contains("ErrorMessage"))
                {
                    string errorTitle = $"API ErrorMessage using condition {searchCondition}";
                    // Only the ErrorMessage key is kept. If the reply is a JSON array, this
                    // deserialization throws and the general catch returns null instead.
                    ApiError errorMessage = JsonConvert.DeserializeObject<ApiError>(jsonResponse);
                    Exception errorEx = new Exception(JsonConvert.SerializeObject(errorMessage, Formatting.Indented));

                    GV.ErrorLog.Add(errorEx, errorTitle);
                    EventLogger.GenerateEvent(errorEx, errorTitle);
                    // An API error yields the same null as an exception, and the shared
                    // connection-error flag is not touched on this path.
                    connData = null;
                }
                else
                {
                    // The reply must be a JSON array of row objects. An object-shaped reply throws
                    // here and ends in the general catch. Row nulls leave fields at their defaults
                    // because of each property's NullValueHandling.Ignore.
                    connData.DataSet = JsonConvert.DeserializeObject<List<ZTrackShip>>(JsonConvert.SerializeObject(response));
                    // The Success setter also sets GlobalVars.Instance.SqlConnectError to false.
                    connData.Success = true;
                }
                return connData;
            }
            catch (WebException webException)
            {
                // Both catches log to three places and return null rather than a faulted task, so
                // awaiting callers must check for null.
                GV.ErrorLog.Add(new Exception($"HttpPostAsync Connection WebException using condition {searchCondition}", webException), "HttpPost With SerialList WebException");
                EventLogger.GenerateEvent(webException, $"HttpPostAsync WebException {searchCondition}");
                Console.WriteLine($"HttpPost with serial list WebException using condition {searchCondition} - {webException.Message}");
                return null;
            }
            catch (Exception ex)
            {
                GV.ErrorLog.Add(new Exception($"HttpPostAsync Connection Exception using condition {searchCondition}", ex), "HttpPost With SerialList Exception");
                EventLogger.GenerateEvent(ex, $"HttpPostAsync Exception {searchCondition}");
                Console.WriteLine($"HttpPost with serial list Exception using condition {searchCondition} - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Perform an Api request to search Sql database
        /// </summary>
        /// <returns>Record set of returned database rows including validation details</returns>
        public async Task<JsonConnectionData> HttpPost(SqlRestSearchType searchCondition, BaseModelInfo uceDevice, JsonPostBody postBody)
        {
            try
            {
                // Same flow as the other overload, but the caller supplies the whole body,
                // typically from BuildPostBody. Unlike the other overload, an empty serial list
                // here is sent as an empty JSON array rather than null.
                JsonConnectionData connData = new JsonConnectionData();
                UcEngineModelInfo uce_info = new UcEngineModelInfo
                {
                    SerialNo = uceDevice.SerialNumber,
                    MacAddress = uceDevice.MacAddress,
                    MaterialNo = uceDevice.ModelNumber
                };
                string uce = JsonConvert.SerializeObject(uce_info);

                _hmacClient = new HmacHttpClient(GV.BaseUrl, uce);

                string requestUri = $"api/{searchCondition}";
                string jsonData = JsonConvert.SerializeObject(postBody);
                // Converts the caller's object into a JSON token tree for the dynamic Post call,
                // exactly as the other overload does.
                dynamic jsonBody = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(postBody));
                dynamic response = await _hmacClient.Post<dynamic>(requestUri, jsonBody);
                string jsonResponse = JsonConvert.SerializeObject(response);

                // Same substring test as the other overload: a match anywhere in the reply text
                // means an API error.
                if (jsonResponse.Contains("ErrorMessage"))
                {
                    string errorTitle = $"API ErrorMessage using condition {searchCondition}";
                    ApiError errorMessage = JsonConvert.DeserializeObject<ApiError>(jsonResponse);
                    Exception errorEx = new Exception(JsonConvert.SerializeObject(errorMessage, Formatting.Indented));

                    GV.ErrorLog.Add(errorEx, errorTitle);
                    EventLogger.GenerateEvent(errorEx, errorTitle);
                    connData = null;
                }
                else
                {
                    // Succeeds only for an array-shaped reply. Anything else throws and is caught
                    // below, returning null.
                    connData.DataSet = JsonConvert.DeserializeObject<List<ZTrackShip>>(JsonConvert.SerializeObject(response));
                    connData.Success = true;
                }
                return connData;
            }
            catch (WebException webException)
            {
                // Log titles here name the JSON-body variant, so entries from the two overloads
                // can be told apart.
                GV.ErrorLog.Add(new Exception($"HttpPost Connection WebException using condition {searchCondition}", webException), "HttpPost With JsonBody WebException");
                EventLogger.GenerateEvent(webException, $"HttpPost WebException {searchCondition}");
                Console.WriteLine($"HttpPost with Json body WebException using condition {searchCondition} - {webException.Message}");
                return null;
            }
            catch (Exception ex)
            {
                GV.ErrorLog.Add(new Exception($"HttpPost Connection ErrExceptionor using condition {searchCondition}", ex), "HttpPost With JsonBody Exception");
                EventLogger.GenerateEvent(ex, $"HttpPost Exception {searchCondition}");
                Console.WriteLine($"HttpPost with Json body Exception using condition {searchCondition} - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Perform an Api request to Sql database to activate and subscription.
        /// </summary>
        /// <returns>Summary status for posting activate plan</returns>
        public JsonConnectionData HttpPostActivate(SqlRestSearchType SearchCondition, BaseModelInfo uceDevice, JsonPostActivate PostBody)
        {
            try
            {
                // Synchronous counterpart of HttpPost that posts an activation body, typically
                // from BuildPostActivate, and parses the reply the same way.
                JsonConnectionData connData = new JsonConnectionData();
                UcEngineModelInfo uce_info = new UcEngineModelInfo
                {
                    SerialNo = uceDevice.SerialNumber,
                    MacAddress = uceDevice.MacAddress,
                    MaterialNo = uceDevice.ModelNumber
                };
                string uce = JsonConvert.SerializeObject(uce_info);

                _hmacClient = new HmacHttpClient(GV.BaseUrl, uce);

                string requestUri = $"api/{SearchCondition}";

                JsonSerializerSettings floatsettings = new JsonSerializerSettings();
                floatsettings.Converters = new[] { new DecimalJsonConverter() };
                JsonSerializerSettings settings = floatsettings;

                JsonSerializerSettings serSettings = new JsonSerializerSettings();
                serSettings.FloatParseHandling = FloatParseHandling.Double;

                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(PostBody));

                dynamic jsonBody = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(PostBody));
                // Blocking on Result wraps any failure of the post in an AggregateException. Such
                // failures therefore reach the general catch below rather than the WebException
                // one.
                var response = _hmacClient.Post<dynamic>(requestUri, jsonBody).Result;

                // API Validation Error
                string jsonResponse = JsonConvert.SerializeObject(response);
                // An error reply is detected and logged exactly as in HttpPost, and the method
                // then returns null.
                if (jsonResponse.Contains("ErrorMessage"))
                {
                    string errorTitle = $"API ErrorMessage using condition {SearchCondition}";
                    ApiError errorMessage = JsonConvert.DeserializeObject<ApiError>(jsonResponse);
                    Exception errorEx = new Exception(JsonConvert.SerializeObject(errorMessage, Formatting.Indented));

                    GV.ErrorLog.Add(errorEx, errorTitle);
                    EventLogger.GenerateEvent(errorEx, errorTitle);
                    connData = null;
                }
                else
                {
                    // Activation replies are parsed as ZTrackShip rows too, so the reply must be a
                    // JSON array.
                    connData.DataSet = JsonConvert.DeserializeObject<List<ZTrackShip>>(JsonConvert.SerializeObject(response));
                    connData.Success = true;
                }

                return connData;
            }
            catch (WebException webException)
            {
                // Both catches use the same log title, so the two failure kinds differ only in the
                // wrapped exception.
                GV.ErrorLog.Add(new Exception($"HttpPostActivate Connection Error using condition {SearchCondition}", webException), "HttpPostActivate Error");
                EventLogger.GenerateEvent(webException, $"HttpPostActivate WebException {SearchCondition}");
                Console.WriteLine($"HttpPostActivate Error using condition {SearchCondition} - {webException.Message}");
                return null;
            }
            catch (Exception ex)
            {
                GV.ErrorLog.Add(new Exception($"HttpPostActivate Connection Error using condition {SearchCondition}", ex), "HttpPostActivate Error");
                EventLogger.GenerateEvent(ex, $"HttpPostActivate Exception {SearchCondition}");
                Console.WriteLine($"HttpPostActivate Error using condition {SearchCondition} - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds a JSON Post Body 
        /// </summary>
        public JsonPostBody BuildPostBody(List<string> serialNoList = null, BaseModelInfo assemblyDevice = null, ZTrackShip sqlZtrkDeviceDetails = null, bool deviceActive = false)
        {
            // Each section stays null unless its source argument is supplied, and null sections
            // are serialized as JSON nulls.
            JsonSubInfo SubscriptionInfo = null;
            JsonCustomerInfo CustomerInfo = null;
            JsonAssyInfo AssemblyInfo = null;

            if (assemblyDevice != null)
            {
                // Takes the serial, model name and model number from the assembly device, using
                // the model name as the description and the model number as the material.
                AssemblyInfo = new JsonAssyInfo
                {
                    Serial = assemblyDevice.SerialNumber,
                    Description = assemblyDevice.ModelName,
                    Material = assemblyDevice.ModelNumber
                };
            }

            if (sqlZtrkDeviceDetails != null)
            {
                // A subscription section is produced only when deviceActive is true and row
                // details are supplied. Its status is always the literal "Active", and its start
                // and end strings are copied verbatim.
                if (deviceActive)
                {
                    SubscriptionInfo = new JsonSubInfo()
                    {
                        Id = sqlZtrkDeviceDetails.SubscriptionId,
                        Status = "Active",
                        Start = sqlZtrkDeviceDetails.SubscriptionStart,
                        End = sqlZtrkDeviceDetails.SubscriptionEnd
                    };
                }
                // Customer details are filled from the row whether or not deviceActive is set, and
                // the contact fields stay unset. The cast drops any fractional part of the double,
                // e.g. 1234.0 becomes 1234.
                CustomerInfo = new JsonCustomerInfo
                {
                    ProjectName = sqlZtrkDeviceDetails.ProjectName,
                    Number = (int)sqlZtrkDeviceDetails.CustomerNumber,
                    Name = sqlZtrkDeviceDetails.CustomerName,
                };
            }

            // The serial list is passed through as given, so an empty list stays an empty list
            // rather than becoming null.
            JsonPostBody PostBody = new JsonPostBody(serialNoList, CustomerInfo, AssemblyInfo, SubscriptionInfo);

            return PostBody;
        }

        /// <summary>
        /// Builds a JSON Post Body for Activate
        /// </summary>
        public JsonPostActivate BuildPostActivate(List<BaseModelInfo> deviceList = null, BaseModelInfo assemblyDevice = null, ZTrackShip sqlZtrkDeviceDetails = null, bool deviceActive = false)
        {
            // Mirrors BuildPostBody but describes each device in full instead of sending bare
            // serial numbers.
            List<JsonDeviceInfo> DeviceList = null;
            JsonSubInfo SubscriptionInfo = null;
            JsonCustomerInfo CustomerInfo = null;
            JsonAssyInfo AssemblyInfo = null;


            // A null list and an empty list both leave Devices null, so neither one sends an empty
            // array.
            if (deviceList != null && deviceList?.Count > 0)
            {
                DeviceList = new List<JsonDeviceInfo>();
                foreach (BaseModelInfo device in deviceList)
                {
                    // Each device maps one-to-one in list order, with its type sent as a string. A
                    // null entry in the list throws NullReferenceException, which this method does
                    // not catch.
                    DeviceList.Add(new JsonDeviceInfo()
                    {
                        ModelName = device.ModelName,
                        ModelNumber = device.ModelNumber,
                        ModelType = device.DeviceType.ToString(),
                        ModelSerialNo = device.SerialNumber
                    });
                }
            }

            if (assemblyDevice != null)
            {
                AssemblyInfo = new JsonAssyInfo
                {
                    Serial = assemblyDevice.SerialNumber,
                    Description = assemblyDevice.ModelName,
                    Material = assemblyDevice.ModelNumber
                };
            }

            if (sqlZtrkDeviceDetails != null)
            {
                // Uses the same rule as BuildPostBody: the subscription section requires both the
                // row and deviceActive, and its status is fixed to "Active".
                if (deviceActive)
                {
                    SubscriptionInfo = new JsonSubInfo()
                    {
                        Id = sqlZtrkDeviceDetails.SubscriptionId,
                        Status = "Active",
                        Start = sqlZtrkDeviceDetails.SubscriptionStart,
                        End = sqlZtrkDeviceDetails.SubscriptionEnd
                    };
                }

                // Customer number truncation and unset contact fields follow the same rules as
                // BuildPostBody.
                CustomerInfo = new JsonCustomerInfo
                {
                    ProjectName = sqlZtrkDeviceDetails.ProjectName,
                    Number = (int)sqlZtrkDeviceDetails.CustomerNumber,
                    Name = sqlZtrkDeviceDetails.CustomerName,
                };
            }

            JsonPostActivate PostBody = new JsonPostActivate(DeviceList, CustomerInfo, AssemblyInfo, SubscriptionInfo);

            return PostBody;
        }
    }

    #region Json Converters
    /// <summary>
    /// Property names serialize unchanged because no attributes rename them. This is the shape both
    /// HttpPost overloads send.
    /// </summary>
    public class JsonPostBody
    {
        public List<string> Serial { get; set; }

        public JsonCustomerInfo CustomerInfo { get; set; }

        public JsonAssyInfo AssemblyInfo { get; set; }

        public JsonSubInfo SubscriptionInfo { get; set; }

        /// <summary>
        /// Because every parameter is optional, the constructor also acts as a parameterless one,
        /// which the object initializer in HttpPost relies on.
        /// </summary>
        public JsonPostBody(List<string> SerialNos = null, JsonCustomerInfo CustomerInfo = null, JsonAssyInfo AssemblyInfo = null, JsonSubInfo SubscriptionInfo = null)
        {
            this.Serial = SerialNos;
            this.CustomerInfo = CustomerInfo;
            this.AssemblyInfo = AssemblyInfo;
            this.SubscriptionInfo = SubscriptionInfo;
        }
    }

    /// <summary>
    /// Activation body: the same shape as JsonPostBody, but with device descriptions in place of
    /// the serial list.
    /// </summary>
    public class JsonPostActivate
    {
        public List<JsonDeviceInfo> Devices { get; set; }
        public JsonCustomerInfo CustomerInfo { get; set; }
        public JsonAssyInfo AssemblyInfo { get; set; }
        public JsonSubInfo SubscriptionInfo { get; set; }

        public JsonPostActivate(List<JsonDeviceInfo> Devices = null, JsonCustomerInfo CustomerInfo = null, JsonAssyInfo AssemblyInfo = null, JsonSubInfo SubscriptionInfo = null)
        {
            this.Devices = Devices;
            this.CustomerInfo = CustomerInfo;
            this.AssemblyInfo = AssemblyInfo;
            this.SubscriptionInfo = SubscriptionInfo;
        }
    }

    /// <summary>
    /// One device entry in an activation body, filled by BuildPostActivate from the device's model
    /// and serial details.
    /// </summary>
    public class JsonDeviceInfo
    {
        public string ModelName { get; set; }

        public string ModelType { get; set; }

        public string ModelNumber { get; set; }

        public string ModelSerialNo { get; set; }
    }

    /// <summary>
    /// Start and End are plain strings copied from ZTrackShip, so no date parsing or formatting
    /// happens on the way out.
    /// </summary>
    public class JsonSubInfo
    {
        public string Id { get; set; }

        public string Status { get; set; }

        public string Start { get; set; }

        public string End { get; set; }
    }

    public class JsonAssyInfo
    {
        public string Serial { get; set; }

        public string Description { get; set; }

        public string Material { get; set; }
    }

    /// <summary>
    /// The builders here never set the contact fields, so they are sent as nulls unless a caller
    /// fills them.
    /// </summary>
    public class JsonCustomerInfo
    {
        public string ProjectName { get; set; }

        public string Name { get; set; }

        public int Number { get; set; }

        public string ContactName { get; set; }

        public string ContactPhone { get; set; }

        public string ContactEmail { get; set; }
    }
    #endregion

    #region Json record set response
    /// <summary>
    /// Result of a post call. A null instance, rather than a false Success, is what signals failure
    /// in the shown methods.
    /// </summary>
    public class JsonConnectionData
    {
        /// <summary>
        /// The field initializer bypasses the setter, so constructing an instance leaves the shared
        /// error flag untouched.
        /// </summary>
        private bool _Success = false;

        public bool Success
        {
            get { return _Success; }
            // Setting true clears GlobalVars.Instance.SqlConnectError and setting false raises it,
            // so every assignment changes shared state.
            set { _Success = value; GlobalVars.Instance.SqlConnectError = !value; }
        }

        /// <summary>
        /// Stays null unless a reply was parsed successfully.
        /// </summary>
        public List<ZTrackShip> DataSet { get; set; } = null;
    }

    public class DecimalJsonConverter : JsonConverter<decimal>
    {
        public override decimal ReadJson(JsonReader reader, Type objectType, decimal existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return existingValue;
        }

        /// <summary>
        /// Writes the decimal's ToString text unquoted as a raw JSON value. That text follows the
        /// current culture and keeps the decimal's scale, so under a period-decimal culture 2.50m
        /// is written as 2.50.
        /// </summary>
        public override void WriteJson(JsonWriter writer, decimal value, JsonSerializer serializer)
        {
            writer.WriteRawValue(value.ToString());
        }
    }

    /// <summary>
    /// ZSerialGlobal Json data response
    /// </summary>
    public class ZSerialGlobalTable
    {
        /// <summary>
        /// Maps a reply object whose rows sit under a "Table" key.
        /// </summary>
        [JsonProperty("Table", NullValueHandling = NullValueHandling.Ignore)]
        public List<ZSerialGlobal> DeviceDetails { get; set; }
    }

    /// <summary>
    /// Maps reply rows whose JSON keys differ from the property names. Ignoring nulls lets a JSON
    /// null for a double field leave it at 0, instead of failing on a non-nullable type.
    /// </summary>
    public class ZSerialGlobal
    {
        [JsonProperty("Serial", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }

        [JsonProperty("Subscription_ID", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// The FlexCarePlan key is read as a string, not a boolean, so callers compare its text.
        /// </summary>
        [JsonProperty("FlexCarePlan", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionActive { get; set; }

        [JsonProperty("Material_Description", NullValueHandling = NullValueHandling.Ignore)]
        public string MaterialDescription { get; set; }

        [JsonProperty("Material", NullValueHandling = NullValueHandling.Ignore)]
        public double MaterialNumber { get; set; }

        [JsonProperty("Customer_Name", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerName { get; set; }

        [JsonProperty("Contact_Name", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerContact { get; set; }

        [JsonProperty("Contact_Email", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerEmail { get; set; }

        [JsonProperty("Contact_Phone", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerPhone { get; set; }

        [JsonProperty("Customer", NullValueHandling = NullValueHandling.Ignore)]
        public double CustomerNumber { get; set; }

        [JsonProperty("Order", NullValueHandling = NullValueHandling.Ignore)]
        public double OrderNumber { get; set; }

        [JsonProperty("Project_Name", NullValueHandling = NullValueHandling.Ignore)]
        public string ProjectName { get; set; }

        [JsonProperty("ASSY_Description", NullValueHandling = NullValueHandling.Ignore)]
        public string AssyDescription { get; set; }

        [JsonProperty("ASSY_Material", NullValueHandling = NullValueHandling.Ignore)]
        public double AssyMaterialNumber { get; set; }

        [JsonProperty("ASSY_Serial", NullValueHandling = NullValueHandling.Ignore)]
        public string AssySerialNumber { get; set; }

        [JsonProperty("Subscription_Start", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionStart { get; set; }

        [JsonProperty("Subscription_End", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionEnd { get; set; }

        [JsonProperty("Start_Wrrnty", NullValueHandling = NullValueHandling.Ignore)]
        public string WarrantyStart { get; set; }

        [JsonProperty("End_Wrrnty", NullValueHandling = NullValueHandling.Ignore)]
        public string WarrantyEnd { get; set; }
    }

    /// <summary>
    /// ZTrackShip Json data response
    /// </summary>
    public class ZTrackShipTable
    {
        [JsonProperty("Table", NullValueHandling = NullValueHandling.Ignore)]
        public List<ZTrackShip> DeviceDetails { get; set; }
    }

    /// <summary>
    /// Row type that every post reply in this file is parsed into. Because null values are ignored,
    /// missing values leave the numeric fields at 0.
    /// </summary>
    public class ZTrackShip
    {
        [JsonProperty("ID", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("Ship_To_Customer", NullValueHandling = NullValueHandling.Ignore)]
        public double CustomerNumber { get; set; }

        [JsonProperty("Ship_To_Customer_Name", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerName { get; set; }

        [JsonProperty("Bill_To_Customer", NullValueHandling = NullValueHandling.Ignore)]
        public int BillToCustomer { get; set; }

        [JsonProperty("OrdTyp", NullValueHandling = NullValueHandling.Ignore)]
        public string OrderType { get; set; }

        [JsonProperty("Order", NullValueHandling = NullValueHandling.Ignore)]
        public int OrderNumber { get; set; }

        /// <summary>
        /// A null delivery date leaves DateTime.MinValue, since the property is not nullable.
        /// </summary>
        [JsonProperty("Actual_Delv_Date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime ActualDeliveryDate { get; set; }

        [JsonProperty("Tracking_No", NullValueHandling = NullValueHandling.Ignore)]
        public string TrackingNumber { get; set; }

        [JsonProperty("Invoice", NullValueHandling = NullValueHandling.Ignore)]
        public string InvoiceNumber { get; set; }

        [JsonProperty("Comm_Invc", NullValueHandling = NullValueHandling.Ignore)]
        public string CommInvoiceNumber { get; set; }

        [JsonProperty("Rep_Name_1", NullValueHandling = NullValueHandling.Ignore)]
        public string SalesRepName { get; set; }

        [JsonProperty("Project_Name", NullValueHandling = NullValueHandling.Ignore)]
        public string ProjectName { get; set; }

        [JsonProperty("Serial", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }

        [JsonProperty("Material_Desc", NullValueHandling = NullValueHandling.Ignore)]
        public string MaterialDescription { get; set; }

        [JsonProperty("Material", NullValueHandling = NullValueHandling.Ignore)]
        public double MaterialNumber { get; set; }

        [JsonProperty("Component_Material", NullValueHandling = NullValueHandling.Ignore)]
        public int ComponentMaterial { get; set; }

        [JsonProperty("Component_Description", NullValueHandling = NullValueHandling.Ignore)]
        public string ComponentDescription { get; set; }

        [JsonProperty("Component_Serial", NullValueHandling = NullValueHandling.Ignore)]
        public string ComponentSerial { get; set; }

        [JsonProperty("Component_MAC_Address", NullValueHandling = NullValueHandling.Ignore)]
        public string ComponentMacAddress { get; set; }

        [JsonProperty("Country_of_Origin", NullValueHandling = NullValueHandling.Ignore)]
        public string CountryOfOrigin { get; set; }

        /// <summary>
        /// These four subscription strings are what BuildPostBody and BuildPostActivate copy into
        /// JsonSubInfo.
        /// </summary>
        [JsonProperty("Subscription_ID", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionId { get; set; }

        [JsonProperty("FlexCarePlan", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionActive { get; set; }

        [JsonProperty("Subscription_Start", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionStart { get; set; }

        [JsonProperty("Subscription_End", NullValueHandling = NullValueHandling.Ignore)]
        public string SubscriptionEnd { get; set; }
    }

    /// <summary>
    /// Only ErrorMessage survives parsing, so any other keys in an error reply are absent from the
    /// logged exception text.
    /// </summary>
    public class ApiError
    {
        [JsonProperty("ErrorMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }
    }
    #endregion
}
