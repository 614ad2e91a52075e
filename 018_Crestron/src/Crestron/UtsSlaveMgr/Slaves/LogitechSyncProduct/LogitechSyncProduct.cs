/*
 * Keeps one product's status as display strings plus a dictionary of its devices, filled from the
 * AllProducts.Product and AllProducts.Device model objects, and returns a readable text trace of
 * each fill. FillProductInfo sets the product fields. FillDeviceInfo then reads this instance's
 * ProductName, ConnectionState and FirmwareVersion to decide the camera fields, so for a given
 * product it should run after FillProductInfo. The stored state is written either by Serialize, as
 * tab and carriage-return delimited text that DeSerialize parses back, or by Serialize_, as JSON
 * through the shared LogitechSync model. Devices.Add throws on a repeated key, so callers use
 * init(true) before refilling or re-reading the same keys.
 */
using Crestron.Net.Utils;
using Crestron.UtsSlaveMgr.Slaves.LogitechSyncProduct;
using Crestron.Utilities.Models.ObjectComponents.LogitechSync;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using static Crestron.UtsSlaveMgr.Slaves.LogitechSyncProduct.HttpReqResp;

namespace Crestron.UtsSlaveMgr.Slaves.LogitechSyncProduct
{
    /// <summary>
    /// Every value is kept as a string, booleans included ("True"/"False"), so the text format can
    /// carry each field unchanged; Serialize_ turns the boolean ones back into bool.
    /// </summary>
    public class LogitechSyncProduct
    {
        #region public strings
        public string SyncSoftwareVersion { get; set; } = "";
        /// <summary>
        /// Reads "Not Connected" only until the first fill; init sets it to "", not back to this
        /// default.
        /// </summary>
        public string ProductModel { get; set; } = "Not Connected";
        public string ProductName { get; set; } = "";
        public string ConnectionState { get; set; } = "";
        public string FirmwareVersion { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        /// <summary>
        /// Holds "True" or "False" once FillProductInfo finds a configuration whose status is "OK";
        /// in every other case FillProductInfo leaves it at its previous value.
        /// </summary>
        public string IsRightSightEnabled { get; set; } = "";
        public string IsFirmwareUpdateAvailable { get; set; } = "";
        public string UpdateLogitechFirmware { get; set; } = "";
        /// <summary>
        /// Set by FillProductInfo but written by neither Serialize nor Serialize_.
        /// </summary>
        public string UUID { get; set; } = "";

        /// <summary>
        /// The camera pair is set only by FillDeviceInfo, is not reset by init, and is not included
        /// in either serialized form.
        /// </summary>
        public string CameraName { get; set; } = "";
        public string CameraFw { get; set; } = "";
        #endregion

        #region public dictionaries
        /// <summary>
        /// Keys come from the caller in FillDeviceInfo and are "Device2", "Device3", … in
        /// DeSerialize; a duplicate key makes Add throw, the surrounding catch logs it, and that
        /// device is not stored.
        /// </summary>
        public Dictionary<string, LogitechDevice> Devices = new Dictionary<string, LogitechDevice>();
        #endregion

        #region In from Logitech
        /// <summary>
        /// Each property is assigned inside its string.Format argument, so the returned text shows
        /// exactly the value stored. On an exception the text built so far is returned and the
        /// fields already assigned keep their new values; a null product fails at product.name and
        /// returns just "\nProduct:".
        /// </summary>
        public string FillProductInfo(ref AllProducts.Product product)
        {
            string info = "\nProduct:";
            try
            {
                info += string.Format("\n ProductName: {0}", ProductName = product.name);
                info += string.Format("\n ProductModel: {0}", ProductModel = product.model);

                // Both ONLINE and IN_USE count as "Online"; any other state, null included,
                // becomes "Offline".
                if (product.connectionState == "SYNC_CONNECTION_STATE_ONLINE" || product.connectionState == "SYNC_CONNECTION_STATE_IN_USE")
                {
                    info += string.Format("\n ConnectionState: {0}", ConnectionState = "Online");
                }
                else
                {
                    info += string.Format("\n ConnectionState: {0}", ConnectionState = "Offline");
                }

                info += string.Format("\n FirmwareVersion: {0}", FirmwareVersion = product.firmwarePackageVersion);

                // A null or empty serial number is stored as "N/A" rather than left blank.
                if (product.serialNumber == "" || product.serialNumber == null)
                {
                    info += string.Format("\n SerialNumbe: {0}", SerialNumber = "N/A");
                }
                else
                {
                    info += string.Format("\n SerialNumbe: {0}", SerialNumber = product.serialNumber);
                }

                // A configuration whose status is not "OK" adds nothing to the text. A missing
                // configuration prints False, but the property is not assigned in that branch.
                if (product.rightSightConfiguration != null)
                {
                    if (product.rightSightConfiguration.status == "OK")
                    {
                        string enabled;
                        if (product.rightSightConfiguration.enabled)
                            enabled = "True";
                        else
                            enabled = "False";
                        info += string.Format("\n IsRightSightEnabled: {0}", IsRightSightEnabled = enabled);
                    }
                }
                else
                {
                    info += string.Format("\n IsRightSightEnabled: {0}", "False");
                }

                // Only the exact CURRENT state means no update; any other value, null included,
                // sets "True".
                if (product.updateState == "SYNC_UPDATE_STATE_CURRENT")
                {
                    info += string.Format("\n IsFirmwareUpdateAvailable: {0}", IsFirmwareUpdateAvailable = "False");
                }
                else
                {
                    info += string.Format("\n IsFirmwareUpdateAvailable: {0}", IsFirmwareUpdateAvailable = "True");
                }

                info += string.Format("\n UpdateLogitechFirmware: {0}", UpdateLogitechFirmware = "TODO1");
                info += string.Format("\n SyncSoftwareVersion: {0}", SyncSoftwareVersion = "TODO2");

                // UUID is stored last and does not appear in the returned text.
                UUID = product.uuid;
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways(@"Garlanix: Exceptoin FillProductInfo: {0}.", e.Message);
            }
            return info;
        }

        /// <summary>
        /// Clears the product strings and UUID. CameraName and CameraFw are left as they are.
        /// Passing false keeps the existing devices, so later Add calls with the same keys will
        /// fail.
        /// </summary>
        public void init(bool bClearDevices)
        {
            SyncSoftwareVersion = "";
            ProductModel = "";
            ProductName = "";
            ConnectionState = "";
            FirmwareVersion = "";
            SerialNumber = "";
            IsRightSightEnabled = "";
            IsFirmwareUpdateAvailable = "";
            UpdateLogitechFirmware = "";
            UUID = "";

            if (bClearDevices)
                Devices.Clear();
        }
        /// <summary>
        /// Builds a new LogitechDevice from d, adds it to Devices under key, and may also overwrite
        /// this instance's CameraName and CameraFw. currentProudct is used only as the fallback
        /// source for the device name.
        /// </summary>
        public string FillDeviceInfo(AllProducts.Device d, string key, ref LogitechSyncProduct currentProudct)
        {
            string info = "\nDevice:";
            try
            {
                LogitechDevice device = new LogitechDevice();

                //1. get device name
                if (d.name != null)
                    device.Name = d.name;
                else
                    device.Name = currentProudct.ProductName;
                info += string.Format("\n Device name: {0}", device.Name);

                //2. check if Camera
                CameraName = "";
                // At this point info holds only the header and the device-name line, so this is a
                // case-sensitive test for "Camera" in the device name or the fallback product
                // name. For example, "Rally Camera" matches and "camera hub" does not.
                if (info.Contains("Camera"))
                {
                    // A camera that is offline leaves CameraName empty, which also disables the
                    // VIDEO firmware capture in the loop below.
                    if (d.connectionState == "SYNC_CONNECTION_STATE_ONLINE" || d.connectionState == "SYNC_CONNECTION_STATE_IN_USE")
                    {
                        if (d.name != null)
                        {
                            CameraName = d.name;
                        }
                        else
                        {
                            // Reached only when d.name is null, because a named device already
                            // supplied its own name.
                            if (d.formFactor != null)
                            {
                                CameraName = d.formFactor;
                            }
                            else
                            {
                                CameraName = "N/A";
                            }
                        }
                    }
                }
                // formFactor may be null here; string.Format prints null as an empty string.
                info += string.Format("\n formFactor {0}", device.FormFactor = d.formFactor);

                //3. connection
                if (d.connectionState == null || d.connectionState == "")
                {
                    // Unlike the product state, an empty or null device state becomes "N/A"
                    // instead of "Offline".
                    info += string.Format("\n connectionState {0}", device.ConnectionState = "N/A");
                }
                else if (d.connectionState == "SYNC_CONNECTION_STATE_ONLINE" || d.connectionState == "SYNC_CONNECTION_STATE_IN_USE")
                {
                    info += string.Format("\n connectionState {0}", device.ConnectionState = "Online");
                }
                else
                {
                    info += string.Format("\n connectionState {0}", device.ConnectionState = "Offline");
                }

                // The device serial is always "N/A"; nothing from d is read for it.
                info += string.Format("\n SerialNumber: {0}", device.SerialNumber = "N/A");

                string FwString = "";
                int count = 0;
                string Pid = "";
                string type = "";
                string typeFw = "";
                // A null d.information, or an entry with a null type, throws; the catch then logs
                // the error and the device is never added.
                foreach (AllProducts.Information data in d.information)
                {
                    //4. FW version 
                    int selQuery = d.information.Count();

                    // When several entries are VIDEO, which is compared case-insensitively,
                    // CameraFw ends with the last one's firmware.
                    if (CameraName.Length > 0)
                    {
                        if (data.type.ToUpper() == "VIDEO")
                            CameraFw = data.firmwareVersion;                       
                    }

                    // These name checks run on every entry after the VIDEO check, so for these
                    // product names the product FirmwareVersion replaces any VIDEO firmware. The
                    // last two also set CameraName even when no camera was detected above.
                    if (ProductName == "Rally" && ConnectionState == "Online")
                    {
                        CameraFw = FirmwareVersion;
                    }
                    if (ProductName == "MeetUp" && ConnectionState == "Online")
                    {
                        CameraName = "Logitech MeetUp";
                        CameraFw = FirmwareVersion;
                    }
                    else
                    if (ProductName == "Rally Bar" && ConnectionState == "Online")
                    {
                        CameraName = "Garlanix Rally Bar";
                        CameraFw = FirmwareVersion;
                    }

                    type = data.type;
                    typeFw = data.firmwareVersion;

                    // The ", " separator is added for every entry except the last, since selQuery
                    // - count exceeds 1 until the final entry. For example, entries SELF 1.0,
                    // VIDEO 2.0 and AUDIO 3.0 give "1.0, VIDEO:2.0, AUDIO:3.0"; SELF entries carry
                    // no type prefix.
                    if (type.ToUpper() == @"SELF")
                    {
                        FwString += String.Format(@"{0}{1}", typeFw, (selQuery - count) > 1 ? ", " : @"");
                    }
                    else
                    {
                        FwString += String.Format(@"{0}:{1}{2}", type, typeFw, (selQuery - count) > 1 ? ", " : @"");
                    }

                    //5. Get the Pid of the device
                    if (Pid == "")
                    {
                        // Convert.ToString(x, 16) never returns an empty string, so only the first
                        // entry's pid is used. A pid of 2114 becomes "842" and is padded to
                        // "0842", while 0 stays "0" without padding.
                        Pid = Convert.ToString(data.pid, 16).ToUpper();
                        if (Pid != "0")
                            Pid = Pid.PadLeft(4, '0');
                    }
                    count++;
                }

                // A zero pid ("0") is too short and is not appended; otherwise the example above
                // ends as "..., AUDIO:3.0, PID:0x0842". With no entries, FwString stays "" and no
                // PID is added.
                if(Pid.Length >= 4)
                    FwString += String.Format(", PID:0x{0}", Pid);

                info += string.Format("\n FirmwareVersion: {0}", device.FirmwareVersion = FwString);

                //6. Get Mac addresses
                string macAddress = "N/A";
                if (d.properties != null)
                {
                    // Reflection checks whether the runtime type of properties exposes a public
                    // property named _1 or _2. If properties exists but has neither, both MAC
                    // fields keep their "" default instead of "N/A".
                    if (d.properties.GetType().GetProperty("_1") != null)
                    {
                        macAddress = String.Format(@"{0}", d.properties._1 == null ? "N/A" : d.properties._1);
                        info += string.Format("\n MacAddress: {0}", device.MacAddress = macAddress);
                    }
                    if (d.properties.GetType().GetProperty("_2") != null)
                    {
                        macAddress = String.Format(@"{0}", d.properties._2 == null ? "N/A" : d.properties._2);
                        info += string.Format("\n BleMacAddress: {0}", device.BleMacAddress = macAddress);
                    }
                }
                else
                {
                    // With no properties object at all, both addresses are recorded as "N/A".
                    info += string.Format("\n MacAddress: {0}", device.MacAddress = macAddress);
                    info += string.Format("\n BleMacAddress: {0}", device.BleMacAddress = macAddress);
                }

                // The device UUID is kept in memory only; neither serializer writes it.
                device.UUID = d.uuid;
                DbgTrace.TraceVerbose(@"Garlanix: Add device into dictionary: key {0}, Name {1}.", key, device.Name);
                // Everything before this line has already run, including the camera fields, so a
                // duplicate key still leaves those changes in place even though the device is not
                // stored.
                Devices.Add(key, device);
            }
            catch (Exception e)
            {
                // The whole exception, not just its message, is traced here.
                DbgTrace.TraceAlways(@"Garlanix: Exceptoin FillDeviceInfo: {0}.", e);
            }
            return info;
        }

        #endregion

        #region Serialize/DeSerialize

        #region Serialize
        /// <summary>
        /// Produces a header row, a product row and then one row per device in dictionary
        /// enumeration order. Each field is written as "name:value" followed by a tab, and each row
        /// ends with '\r'. For example, a product named Tap contributes "ProductName:Tap\t". On an
        /// exception, the text built so far is returned.
        /// </summary>
        public string Serialize()
        {
            string serialJoin = "";
            try
            {
                // DeSerialize skips this first row by position, so its value is never read back.
                AddFieldValue(ref serialJoin, @"LOGITECH_SYNC_DATA_TO_XIO", @"27719");
                AddNewRow(ref serialJoin);

                // UUID, CameraName and CameraFw are not written, so they do not survive a round
                // trip through DeSerialize.
                AddFieldValue(ref serialJoin, @"SyncSoftwareVersion", SyncSoftwareVersion);
                AddFieldValue(ref serialJoin, @"ProductModel", ProductModel);
                AddFieldValue(ref serialJoin, @"ProductName", ProductName);
                AddFieldValue(ref serialJoin, @"ConnectionState", ConnectionState);
                AddFieldValue(ref serialJoin, @"FirmwareVersion", FirmwareVersion);
                AddFieldValue(ref serialJoin, @"SerialNumber", SerialNumber);
                AddFieldValue(ref serialJoin, @"IsRightSightEnabled", IsRightSightEnabled);
                AddFieldValue(ref serialJoin, @"IsFirmwareUpdateAvailable", IsFirmwareUpdateAvailable);
                AddFieldValue(ref serialJoin, @"UpdateLogitechFirmware", UpdateLogitechFirmware);
                AddNewRow(ref serialJoin);

                //Devices
                for (int i = 0; i < Devices.Count(); i++)
                {
                    var item = Devices.ElementAt(i);
                    var itemValue = item.Value;
                    LogitechDevice ld = itemValue;

                    AddFieldValue(ref serialJoin, @"SerialNumber", ld.SerialNumber);
                    AddFieldValue(ref serialJoin, @"Name", ld.Name);
                    AddFieldValue(ref serialJoin, @"FormFactor", ld.FormFactor);
                    AddFieldValue(ref serialJoin, @"ConnectionState", ld.ConnectionState);
                    AddFieldValue(ref serialJoin, @"BleMacAddress", ld.BleMacAddress);
                    AddFieldValue(ref serialJoin, @"MacAddress", ld.MacAddress);
                    AddFieldValue(ref serialJoin, @"FirmwareVersion", ld.FirmwareVersion);

                    AddNewRow(ref serialJoin);
                }
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways(@"Garlanix: Exceptoin Serialize: {0}.", e.Message);
            }
            return serialJoin;
        }

        /// <summary>
        /// Nothing is escaped. A value round-trips through PopulateProduct or PopulateDevice only
        /// if it contains no ':', tab or '\r'; a value with a ':' splits into more than two parts
        /// and is skipped on read.
        /// </summary>
        private void AddFieldValue(ref string serialJoin, string f, string v)
        {
            serialJoin += f;
            serialJoin += ':';
            serialJoin += v;
            serialJoin += '\t';
        }
        /// <summary>
        /// Because every row, the last one included, ends with '\r', splitting the text yields one
        /// trailing empty element.
        /// </summary>
        private void AddNewRow(ref string serialJoin)
        {
            serialJoin += '\r';
        }
        #endregion

        #region deSerialize 

        /// <summary>
        ///  deSerialize
        /// </summary>
        /// <param name="strFromFw"></param>
        public void DeSerialize(string strFromFw)
        {
            try
            {
                // Split gives index 0 for the header, 1 for the product, and 2 onward for devices,
                // so the first device is stored as "Device2". The trailing empty element goes to
                // PopulateDevice, which adds nothing for it. Devices is not cleared here, and a
                // null input throws into the catch below.
                string[] split = strFromFw.Split('\r');
                for (int i = 0; i < split.Count(); i++)
                {
                    if (i == 0) /*nothing to do*/
                        continue;

                    if (i == 1) /*Product*/
                    {
                        PopulateProduct(split[i]);
                    }
                    else          /*Device*/
                    {
                        string key = String.Format(@"Device{0}", i);                       
                        PopulateDevice(split[i], key);
                    }
                }
            }
            catch (Exception exc)
            {
                string msg = String.Format("Exception DeSerialize ERROR: \r\n   {0}", exc);
                DbgTrace.TraceAlways(@"Garlanix: {0}", msg);
            }
        }

        private void PopulateProduct(string thisProduct)
        {
            try
            {
                // Only parts that split into exactly two pieces are used, so the empty part after
                // the last tab is ignored. "SerialNumber:" still matches and stores an empty
                // string, and product fields that are missing keep their previous values.
                string[] arrayJoints = thisProduct.Split('\t');
                foreach (string s in arrayJoints)
                {
                    String[] param = s.Split(':');
                    if (param.Length == 2)
                    {
                        if (param[0] == @"SyncSoftwareVersion")       SyncSoftwareVersion = param[1];
                        else if (param[0] == @"ProductModel")         ProductModel = param[1];
                        else if (param[0] == @"ProductName")          ProductName = param[1];
                        else if (param[0] == @"ConnectionState")      ConnectionState = param[1];
                        else if (param[0] == @"FirmwareVersion")      FirmwareVersion = param[1];
                        else if (param[0] == @"SerialNumber")         SerialNumber = param[1];
                        else if (param[0] == @"IsRightSightEnabled")  IsRightSightEnabled = param[1];
                        else if (param[0] == @"IsFirmwareUpdateAvailable")  IsFirmwareUpdateAvailable = param[1];
                        else if (param[0] == @"UpdateLogitechFirmware") UpdateLogitechFirmware = param[1];
                        else
                        {
                            DbgTrace.TraceAlways(@"Garlanix: ERROR in PopulateDevice()");
                        }
                    }
                }

              }
            catch (Exception e)
            {
                DbgTrace.TraceAlways(@"Garlanix: Exceptoin PopulateProduct: {0}.", e.Message);
            }
        }

        /// <summary>
        /// A row is stored only if its last two-part field was a recognised name. Each recognised
        /// name sets bInserted and each unknown one clears it, so an unknown field at the end of
        /// the row causes the whole row to be dropped.
        /// </summary>
        private void PopulateDevice(string aDevice, string key)
        {
            try
            {
                string[] arrayJoints = aDevice.Split('\t');

                LogitechDevice d = new LogitechDevice();
                bool bInserted = false;
                foreach (string s in arrayJoints)
                {
                    String[] param = s.Split(':');
                    if (param.Length == 2)
                    {
                        bInserted = true;
                        if (param[0] == @"SerialNumber")        d.SerialNumber = param[1];
                        else if (param[0] == @"Name")           d.Name = param[1];
                        else if (param[0] == @"FormFactor")     d.FormFactor = param[1];
                        else if (param[0] == @"ConnectionState") d.ConnectionState = param[1];
                        else if (param[0] == @"BleMacAddress")  d.BleMacAddress = param[1];
                        else if (param[0] == @"MacAddress")     d.MacAddress = param[1];
                        else if (param[0] == @"FirmwareVersion") d.FirmwareVersion = param[1];
                        else
                        {
                            bInserted = false;
                            DbgTrace.TraceAlways(@"Garlanix: ERROR in PopulateDevice()");
                        }
                    }
                }
                // A row with no two-part fields, such as the trailing empty one, never sets
                // bInserted and adds nothing.
                if(bInserted)
                    Devices.Add(key, d);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways(@"Garlanix: Exceptoin PopulateDevice: {0}.", e.Message);
            }
        }
        #endregion

        #region Serialize_ and DeSerialize_

        /// <summary>
        /// Copies the stored strings into the shared LogitechSync model and returns the result of
        /// JsonConvert.SerializeObject, or "" if anything throws.
        /// </summary>
        public string Serialize_()
        {
            string json = "";
            try
            {
                //Serialize
                Crestron.Utilities.Models.ObjectComponents.LogitechSync.LogitechSync ls = new Utilities.Models.ObjectComponents.LogitechSync.LogitechSync();
                ls.SyncSoftwareVersion = SyncSoftwareVersion;
                ls.ProductModel = ProductModel;
                ls.ProductName = ProductName;
                ls.ConnectionState = ConnectionState;
                ls.FirmwareVersion = FirmwareVersion;
                ls.SerialNumber = SerialNumber;
                // Only the exact string "True" maps to true; "False", "", "N/A" and any other text
                // map to false.
                ls.IsRightSightEnabled = (IsRightSightEnabled == "True" ? true : false);
                ls.IsFirmwareUpdateAvailable = (IsFirmwareUpdateAvailable == "True" ? true : false);
                ls.UpdateLogitechFirmware = (UpdateLogitechFirmware == "True" ? true : false);

                Utilities.Models.ObjectComponents.LogitechSync.LogitechDevice temp;

                ls.Devices = new Dictionary<string, Utilities.Models.ObjectComponents.LogitechSync.LogitechDevice>();
                for (int i = 0; i < Devices.Count(); i++)
                {
                    //New structure
                    temp = new Utilities.Models.ObjectComponents.LogitechSync.LogitechDevice();

                    /*Devices*/
                    var item = Devices.ElementAt(i);
                    var itemValue = item.Value;
                    LogitechDevice ld = itemValue;

                    temp.SerialNumber = ld.SerialNumber;
                    temp.Name = ld.Name;
                    temp.FormFactor = ld.FormFactor;
                    temp.ConnectionState = ld.ConnectionState;
                    temp.BleMacAddress = ld.BleMacAddress;
                    temp.MacAddress = ld.MacAddress;
                    temp.FirmwareVersion = ld.FirmwareVersion;

                    // Keys are renumbered from "Device0" in dictionary enumeration order, so the
                    // original keys, which may come from the caller or from DeSerialize's
                    // "Device2"-based numbering, are not kept.
                    string key = String.Format(@"Device{0}", i);
                    ls.Devices.Add(key, temp); 
                }

                json = JsonConvert.SerializeObject(ls);
            }
            catch (Exception e)
            {
                DbgTrace.TraceAlways(@"Garlanix: Exceptoin Serialize_: {0}.", e.Message);
            }

            return json;
        }

        public Crestron.Utilities.Models.ObjectComponents.LogitechSync.LogitechSync DeSerialize_(string strFromFw)
        {
            return (new Utilities.Models.ObjectComponents.LogitechSync.LogitechSync());
        }

        #endregion
        #endregion

        /// <summary>
        /// A plain holder for one device. Every field defaults to "", so any field that
        /// FillDeviceInfo or PopulateDevice does not set serializes as an empty value.
        /// </summary>
        public class LogitechDevice
        {
            public string SerialNumber { get; set; } = "";
            public string Name { get; set; } = "";
            public string FormFactor { get; set; } = "";
            public string ConnectionState { get; set; } = "";
            public string BleMacAddress { get; set; } = "";
            public string MacAddress { get; set; } = "";
            public string FirmwareVersion { get; set; } = "";

            public string UUID { get; set; } = "";
        }
    }
}
