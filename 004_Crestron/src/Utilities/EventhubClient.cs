using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Crestron.Utilities
{
    /// <summary>
    /// This class contains reference methods of event hub send and receive operations.
    /// </summary>
    public class EventhubClient : IEventHubClient
    {
        string EventHubConnectionString;
        string EventHubName;
        string EventHubs;
        int RegionCount = 0;
        int WaitTimeinMilliSeconds = 1000;
        private Dictionary<string, EventHubClient> _client = null;
        readonly object lockObject = new object();

        /// <summary>
        /// Injector provides basic configuration content
        /// </summary>
        /// <param name="configManager"></param>
        /// <param name="log"></param>
        /// <param name="customEventHubs"></param>
        public EventhubClient(microservice_configManagerLib.IConfigManager configManager, ILog log, string customEventHubs = "EventHubs")
        {

            EventHubClientDIResolver.Config = configManager;
            EventHubClientDIResolver.Log = log;
            EventHubConnectionString = EventHubClientDIResolver.Config["EventHubConnectionString"];
            EventHubName = EventHubClientDIResolver.Config["EventHubName"];
            EventHubs = EventHubClientDIResolver.Config[customEventHubs];
            // RegionCount is the number of clients expected before sending to all hubs. It
            // defaults to 1 when the setting is missing.
            RegionCount = EventHubClientDIResolver.Config.AppSettings.Keys.Contains("EventHubRegions") ? Convert.ToInt32(EventHubClientDIResolver.Config["EventHubRegions"]) : 1;
            // This is the single pause used in Send when fewer clients exist than RegionCount.
            WaitTimeinMilliSeconds = EventHubClientDIResolver.Config.AppSettings.Keys.Contains("WaitTimeinMilliSeconds") ? Convert.ToInt32(EventHubClientDIResolver.Config["WaitTimeinMilliSeconds"]) : 1000;

        }
        /// <summary>
        /// Return a dictionary of region and event hub client
        /// </summary>
        private Dictionary<string, EventHubClient> Client
        {
            get
            {
                // Create lazily the eventHubClient, if necessary
                lock (lockObject)
                {
                    // Clients are built only once, under the lock. They are rebuilt only after
                    // Send clears _client following an error.
                    if (_client == null)
                    {
                        // The EventHubs JSON list takes priority. The single connection string and
                        // name are used only when it is empty.
                        if (!String.IsNullOrEmpty(EventHubs))
                        {
                            _client = CreateEventHubClient(EventHubs);
                        }
                        else
                        {
                            _client = CreateEventHubClient(EventHubConnectionString, EventHubName);

                        }
                    }
                }

                return _client;
            }
        }
        /// <summary>
        /// Return event hub client based on region as nullable feature
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private EventHubClient this[string key]
        {
            get
            {
                EventHubClient client;
                // Region lookup ignores case because the dictionaries use
                // InvariantCultureIgnoreCase. An unknown region gives null.
                if (Client.TryGetValue(key, out client))
                {
                    return client;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Given the proper connection string and event hub name, return event hub client
        /// </summary>
        /// <param name="eventHubConnectionString"></param>
        /// <param name="eventHubName"></param>
        /// <returns></returns>
        private Dictionary<string, EventHubClient> CreateEventHubClient(string eventHubConnectionString, string eventHubName)
        {
            Dictionary<string, EventHubClient> tempdictionary = new System.Collections.Generic.Dictionary<string, EventHubClient>(StringComparer.InvariantCultureIgnoreCase);

            try
            {
                // Default region as NA.
                // This case is more of a system test with only one event hub in NA.
                const string Region = "n/a";

                // Intantiate event hub client with provided event hub name and connection string
                tempdictionary.Add(Region, EventHubClient.CreateFromConnectionString(eventHubConnectionString, eventHubName));

                EventHubClientDIResolver.Log.Write(string.Format("Instantiating single Event Hub client: Region: {0}, Name: {1}", Region, eventHubName));
            }
            catch (Exception unknownException)
            {
                EventHubClientDIResolver.Log.WriteException(unknownException);
            }

            // If creation fails, an empty dictionary is returned and cached, so sends reach no hub
            // until _client is cleared.
            return tempdictionary;
        }

        /// <summary>
        /// Reads the configurations from region based event hub string in a deserialized manner.
        /// </summary>
        /// <param name="eventHubInfoSerialized">Encapsulating all region based event hub customer configuration under one single string.</param>
        /// <returns></returns>
        private Dictionary<string, EventHubClient> CreateEventHubClient(string eventHubInfoSerialized)
        {
            Dictionary<string, EventHubClient> tempdictionary = new System.Collections.Generic.Dictionary<string, EventHubClient>(StringComparer.InvariantCultureIgnoreCase);

            try
            {
                // Convert serialized string to a deserialized region based eventhub collection.
                List<EventHubInfo> eventHubInfo = JsonConvert.DeserializeObject<List<EventHubInfo>>(eventHubInfoSerialized);

                // Because assignment goes through the indexer, a repeated region keeps the last
                // entry. A failure part way through keeps the clients already added.
                foreach (EventHubInfo connection in eventHubInfo)
                {
                    EventHubClientDIResolver.Log.Write(string.Format("Instantiating multiple Event Hub clients: Region: {0}, Name: {1}", connection.Region, connection.Name));

                    // Intantiate event hub client with provided event hub name and connection string corresponding to the respective Region.
                    tempdictionary[connection.Region] = EventHubClient.CreateFromConnectionString(connection.ConnectionString, connection.Name);
                }

            }
            catch (Exception unknownException)
            {
                EventHubClientDIResolver.Log.WriteException(unknownException);
            }

            return tempdictionary;
        }

        /// <summary>
        /// This method is to send the data to all regions if region parameter is null or to the specific region provided as parameter.
        /// </summary>
        /// <typeparam name="T">Can except String/Json. If the item is json serialize to string and send it to event hub</typeparam>
        /// <param name="EventHubPartitionKey">Parition key as a collection in the stream</param>
        /// <param name="item">Actual Data</param>
        public async Task Send<T>(string EventHubPartitionKey, T item)
        {
            // An empty region makes the other overload send to every configured hub.
            await Send(string.Empty, EventHubPartitionKey, item);
        }

        /// <summary>
        /// This method is to send the data to all regions if region parameter is null or to the specific region provided as parameter.
        /// </summary>
        /// <typeparam name="T">Can except String/Json. If the item is json serialize to string and send it to event hub</typeparam>
        /// <param name="EventHubPartitionKey">Parition key as a collection in the stream</param>
        /// <param name="item">Actual Data</param>
        /// <param name="Region">Partition location</param>
        public async Task Send<T>(string Region, string EventHubPartitionKey, T item, string ScheduledId = null)
        {
            try
            {
                // The logging switch is read on every call, so changing the config takes effect
                // without rebuilding the client.
                bool LogsEnabled = EventHubClientDIResolver.Config.AppSettings.ContainsKey("EventHubClientLogsEnabled") ? Convert.ToBoolean(EventHubClientDIResolver.Config.AppSettings["EventHubClientLogsEnabled"]) : false;

                if (LogsEnabled)
                    EventHubClientDIResolver.Log.Write(string.Format("Send method request received as Region :{0} , and Paritition Key :{1}", Region, EventHubPartitionKey));

                // This exception is thrown inside the try block, so it is logged, clears the
                // cached clients, and is rethrown.
                if (string.IsNullOrEmpty(EventHubPartitionKey))
                {
                    throw new ArgumentException(string.Format("Event Hub partition key cannot be null or empty. Type: {0}", typeof(T).ToString()));
                }

                string serializedData = JsonConvert.SerializeObject(item);
                // append schedule-id to the eventDoc (in-order to validate against executionDoc when the event is processed downstream).
                if (ScheduledId != null)
                {
                    // ScheduledId is added as a string field at the end of the serialized item.
                    serializedData = JsonAppender(serializedData, "scheduledId", ScheduledId);
                }
                // An empty or unknown region falls back to sending to every hub.
                if (string.IsNullOrEmpty(Region) || this[Region] == null)
                {
                    if (LogsEnabled)
                        EventHubClientDIResolver.Log.Write(string.Format("Client keys information :{0}", JsonConvert.SerializeObject(Client.Keys)));
                        
                    //Retry for the EventHub connection after a second if client count mismatches with the required count.    
                    if (Client.Keys == null || Client.Keys.Count < RegionCount)
                    {
                        // This blocks the calling thread for WaitTimeinMilliSeconds, then
                        // continues whether or not more clients have appeared.
                        EventHubClientDIResolver.Log.Write(string.Format("Wait for a second as Client keys :{0} are null or less than region count:{1} for Partition Key {2}", JsonConvert.SerializeObject(Client.Keys), RegionCount, EventHubPartitionKey), Log.Severity.Warning);
                        Thread.Sleep(WaitTimeinMilliSeconds);
                        EventHubClientDIResolver.Log.Write(string.Format("Client keys information :{0} after a second", JsonConvert.SerializeObject(Client.Keys)));
                    }

                    // No region, send to every configured event hub
                    foreach (string key in Client.Keys)
                    {
                        EventHubClientDIResolver.Log.Write(string.Format("Sending type: {0} data to all Event Hubs: Region: {1}, Name: {2}, Paritition Key: {3}", typeof(T).ToString(), key, this[key].Path, EventHubPartitionKey));
                        var data = new EventData(System.Text.Encoding.UTF8.GetBytes(serializedData));
                        data.PartitionKey = EventHubPartitionKey;
                        // Hubs are sent to one after another. A failure stops the remaining hubs,
                        // while earlier hubs have already received the message.
                        await this[key].SendAsync(data);
                    }
                    if (LogsEnabled)
                        EventHubClientDIResolver.Log.Write(string.Format("Successfully message placed into {0} EventHub with Paritition Key :{1}", Region, EventHubPartitionKey));
                }
                else
                {
                    //specific Region, send only to that Region
                    EventHubClientDIResolver.Log.Write(string.Format("Sending type: {0} data to single Event Hub: Region: {1}, Name: {2}, Paritition Key: {3}", typeof(T).ToString(), Region, this[Region].Path, EventHubPartitionKey));
                    var data = new EventData(System.Text.Encoding.UTF8.GetBytes(serializedData));
                    data.PartitionKey = EventHubPartitionKey;
                    await this[Region].SendAsync(data);
                    if (LogsEnabled)
                        EventHubClientDIResolver.Log.Write(string.Format("Successfully message placed into {0} EventHub with Paritition Key :{1}", Region, EventHubPartitionKey));
                }
            }
            catch (Exception err)
            {
                EventHubClientDIResolver.Log.Write(string.Format("Error occured in Paritition Key :{0}, err:{1}", EventHubPartitionKey, err.Message), Log.Severity.Error);
          
                EventHubClientDIResolver.Log.WriteException(err);
                // Clearing the dictionary forces the next Client access to build fresh clients
                // from the config.
                _client = null; //Set client as null for Reinitialization in later attempts
                   
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }

        }


        /// <summary>
        /// This expects a serialized JSON object whose last character is the closing brace; any
        /// other JSON, such as a string or a number, throws ArgumentException. The value is written
        /// as a quoted string without escaping.
        /// </summary>
        public string JsonAppender(string targetJson, string field, object value)
        {
            if (!targetJson.EndsWith("}"))
                throw new ArgumentException(string.Format("Field {0} can only be appended to a JSON object.", field));
            int length = 0;
            string field1 = field + "\":";
         
            length += targetJson.Length - 1;
            // For example, {"a":1} with field scheduledId and value x gives
            // {"a":1,"scheduledId":"x"}.
            return targetJson.Substring(0, length) + ",\"" + field1 + "\"" + value + "\"}";
        }
    }
}
