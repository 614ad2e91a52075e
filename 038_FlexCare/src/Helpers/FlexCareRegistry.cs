/*
 * Stores and reads installation data under one fixed key in the local-machine registry hive. The
 * base key holds subscription values and a license-agreement flag as named values, and each device
 * gets its own subkey with model, model number, serial number, subscription flag and device type.
 * Writers open keys with CreateSubKey, which creates any missing path, and readers open them
 * read-only and turn missing values into empty strings or zero. Most methods catch every
 * exception, print its message to the console and return false, null or a partial result instead
 * of throwing.
 */
using FlexCare.SqlHelper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FlexCare.Helpers
{
    public static class FlexCareRegistry
    {
        /// <summary>
        /// The path is relative to HKEY_LOCAL_MACHINE; each device subkey path is this plus a
        /// backslash and the device's serial number or GUID.
        /// </summary>
        const string baseKey = @"SOFTWARE\Crestron\FlexCare"; //This is the base key path

        /// <summary>
        /// Opens the subkey read-only and disposes of it again; OpenSubKey returns null for a
        /// missing path, which is what makes the result false. The parameter shadows the class
        /// constant, so the subkey name must be a full path from the given root.
        /// </summary>
        public static bool KeyExists(RegistryKey baseKey, string subKeyName)
        {
         using (var rk = baseKey.OpenSubKey(subKeyName))
         {
            return rk != null;
         }
        }

        #region WRITE
        /// <summary>
        /// Writes the five subscription values as named values on the base key and creates the key
        /// if needed; each value is stored with the registry kind inferred from its runtime type.
        /// Returns false on any failure, such as a null value or lacking write access to the
        /// local-machine hive.
        /// </summary>
        public static bool WriteSubscriptionId(ZSerialGlobal SubscriptionInfo)
        {
            try
            {
                using (var rk = Registry.LocalMachine.CreateSubKey(baseKey))
                {
                    rk.SetValue("FlexCareID", SubscriptionInfo.SubscriptionId);
                    rk.SetValue("CustomerName", SubscriptionInfo.CustomerName);
                    rk.SetValue("CustomerID", SubscriptionInfo.CustomerNumber);
                    rk.SetValue("FlexCareStart", SubscriptionInfo.SubscriptionStart);
                    rk.SetValue("FlexCareEnd", SubscriptionInfo.SubscriptionEnd);
                    rk.Close();
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the subkey named after the device GUID, the same name the BaseModelInfo writers
        /// use. The existence check skips the call when the key is absent. DeleteSubKey fails on a
        /// key that has subkeys of its own, and that error is printed and swallowed.
        /// </summary>
        public static void RemoveDeviceInfo(BaseModelInfo Device)
        {
            try
            {
                string subKeyName = baseKey + @"\"+Device.DeviceGuid;
                if (KeyExists(Registry.LocalMachine, subKeyName))
                {
                    Registry.LocalMachine.DeleteSubKey(subKeyName, false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// The old key is named by the removed device's serial number, and the new one by the added
        /// device's GUID through the BaseModelInfo overload. The add runs only when the old key
        /// existed, so nothing is written if there was nothing to remove, and the add's result is
        /// discarded.
        /// </summary>
        public static void SwapDeviceInfo(FlexCareLocalDevice DeviceToRemove, BaseModelInfo DeviceToAdd)
        {
            try
            {
                var subKeyName = baseKey + @"\" + DeviceToRemove.SerialNumber;
                if (KeyExists(Registry.LocalMachine, subKeyName))
                {
                    Registry.LocalMachine.DeleteSubKey(subKeyName, false);
                    AddDeviceInfo(DeviceToAdd);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Reads EulaAccept as text and converts it; Convert.ToBoolean accepts True or False in any
        /// letter case, so the strings written by SetEulaAgreement round-trip. A missing key or
        /// value gives false, and any other text throws a FormatException that is caught and also
        /// gives false.
        /// </summary>
        public static bool GetEulaAgreement()
        {
            try
            {
                bool flag = false;
                using (var rk = Registry.LocalMachine.OpenSubKey(baseKey))
                {
                    flag = rk != null && rk?.GetValue("EulaAccept") != null &&
                           Convert.ToBoolean(rk?.GetValue("EulaAccept").ToString());
                }

                return flag;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Stores the flag as the text True or False rather than as a number, which matches what
        /// GetEulaAgreement parses.
        /// </summary>
        static public void SetEulaAgreement(bool State)
        {
            try
            {
                using (var rk = Registry.LocalMachine.CreateSubKey(baseKey))
                {
                    rk.SetValue("EulaAccept", State.ToString());
                }
            }
            catch (Exception e)
            {            
                Console.WriteLine(e.Message);
            }
        }
        
        /* Purpose: To Add Local System Device Information
         * Parameters: FlexCareLocalDevice Device. The Local FlexCareLocalDevice Data Model Type
         * Returns: bool. True when the device information was written
         */
        public static bool AddDeviceInfo(FlexCareLocalDevice Device)
        {
            try
            {
                // This overload names the subkey by serial number, whereas the BaseModelInfo
                // overloads use the GUID.
                string subKeyName = baseKey + @"\" + Device.SerialNumber;
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(subKeyName))
                {
                    // SetValue throws on a null value, so a null model, model number, subscription
                    // flag or device type lands in the catch and returns false, possibly after
                    // some values were already written.
                    rk.SetValue("Model", Device.Model);
                    rk.SetValue("ModelNumber", Device.ModelNumber);
                    if (!String.IsNullOrEmpty(Device.SerialNumber))
                        rk.SetValue("SerialNumber", Device.SerialNumber);
                    rk.SetValue("FlexCare", Device.FlexCare);
                    rk.SetValue("DeviceType", Device.DeviceType);
                    rk.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        public static bool AddDeviceInfo(BaseModelInfo Device)
        {
            try
            {
                // Nothing is written and false is returned when the device is null or has no
                // serial number, even though the key name comes from the GUID.
                if (!String.IsNullOrEmpty(Device?.SerialNumber))
                {
                    string subKeyName = baseKey + @"\" + Device.DeviceGuid;
                    using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(subKeyName))
                    {
                        rk.SetValue("Model", Device.ModelName);
                        rk.SetValue("ModelNumber", Device.ModelNumber);
                        if (!String.IsNullOrEmpty(Device.SerialNumber))
                            rk.SetValue("SerialNumber", Device.SerialNumber);
                        rk.SetValue("FlexCare", Device.SubscriptionActive);
                        rk.SetValue("DeviceType", Device.DeviceType);
                        rk.Close();
                    }

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes each device under its GUID with no serial-number guard. The first failure stops
        /// the loop and returns false, and devices written before it stay written; an empty list
        /// writes nothing and returns true.
        /// </summary>
        public static bool AddDeviceInfo(List<BaseModelInfo> DeviceList)
        {
            try
            {
                foreach (var Device in DeviceList)
                {
                    string subKeyName = baseKey + @"\" + Device.DeviceGuid;
                    using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(subKeyName))
                    {
                        rk.SetValue("Model", Device.ModelName);
                        rk.SetValue("ModelNumber", Device.ModelNumber);
                        if (!String.IsNullOrEmpty(Device.SerialNumber))
                            rk.SetValue("SerialNumber", Device.SerialNumber);
                        rk.SetValue("FlexCare", Device.SubscriptionActive);
                        rk.SetValue("DeviceType", Device.DeviceType);
                        rk.Close();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        #endregion

        #region READ

        public static ZSerialGlobal ReadSubscriptionId()
        {
            try
            {
                ZSerialGlobal SubscriptionInfo = new ZSerialGlobal();
                using (var rk = Registry.LocalMachine.OpenSubKey(baseKey))
                {
                    SubscriptionInfo.SubscriptionId = rk != null && rk.GetValue("FlexCareID") != null ? rk?.GetValue("FlexCareID").ToString() : String.Empty;
                    SubscriptionInfo.CustomerName = rk != null && rk.GetValue("CustomerName") != null ? rk?.GetValue("CustomerName").ToString() : String.Empty;
                    SubscriptionInfo.CustomerNumber = rk != null && rk.GetValue("CustomerID") != null ? Convert.ToDouble(rk?.GetValue("CustomerID").ToString()) : 0.0;
                    SubscriptionInfo.SubscriptionStart = rk != null && rk.GetValue("FlexCareStart") != null ? rk?.GetValue("FlexCareStart").ToString() : String.Empty;
                    SubscriptionInfo.SubscriptionEnd = rk != null && rk.GetValue("FlexCareEnd") != null ? rk?.GetValue("FlexCareEnd").ToString() : String.Empty;
                    rk?.Close();
                }
                return SubscriptionInfo;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }

        }

        /// <summary>
        /// Scans every device subkey and keeps the last one whose Model value matches the model
        /// name as a regular expression anchored at the start, so the name AB also matches AB12.
        /// Only the serial number and model number are filled in, and null means no match or no
        /// base key. Unlike most methods here, registry errors propagate to the caller.
        /// </summary>
        public static FlexCareLocalDevice ReadDeviceInfo(BaseModelInfo ModelInfo)
        {
            FlexCareLocalDevice flexCareLocalDevice = null;
            if (KeyExists(Registry.LocalMachine, baseKey))
            {
                // This opens the default view, the same one KeyExists and the writers use through
                // Registry.LocalMachine, which follows the bitness of the process.
                using (RegistryKey reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    using (RegistryKey baseKeyReg = reg.OpenSubKey(baseKey))
                    {
                        if (baseKeyReg != null)
                        {
                            string[] subKeyNames = baseKeyReg.GetSubKeyNames();
                            foreach (var keyName in subKeyNames)
                            {
                                using (RegistryKey deviceKey = reg.OpenSubKey(baseKey + @"\" + keyName))
                                {
                                    if (deviceKey != null && deviceKey?.GetValue("Model") != null)
                                    {
                                        if (Regex.Match(deviceKey.GetValue("Model").ToString(), @"^"+ModelInfo.ModelName).Success)
                                        {
                                            flexCareLocalDevice = new FlexCareLocalDevice();                                            
                                            
                                            flexCareLocalDevice.SerialNumber = deviceKey.GetValue("SerialNumber") == null ? String.Empty : deviceKey.GetValue("SerialNumber").ToString();
                                            flexCareLocalDevice.ModelNumber = deviceKey.GetValue("ModelNumber") == null ? String.Empty : deviceKey.GetValue("ModelNumber").ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return flexCareLocalDevice;
        }

        /// <summary>
        /// Returns every device subkey, keyed by its subkey name, which is a serial number or a
        /// GUID depending on which writer created it. Each missing value becomes an empty string,
        /// and because subkey names are unique, Add cannot hit a duplicate. On an exception, the
        /// devices read so far are returned.
        /// </summary>
        public static Dictionary<string, FlexCareLocalDevice> ReadDeviceInfo()
        {
            var returnDevices = new Dictionary<string, FlexCareLocalDevice>();
            try
            {
                if (KeyExists(Registry.LocalMachine, baseKey))
                {
                    using (RegistryKey reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                    {
                        using (RegistryKey baseKeyReg = reg.OpenSubKey(baseKey))
                        {
                            if (baseKeyReg != null)
                            {
                                string[] subKeyNames = baseKeyReg.GetSubKeyNames();
                                foreach (var keyName in subKeyNames)
                                {
                                    using (RegistryKey deviceKey = reg.OpenSubKey(baseKey + @"\" + keyName))
                                    {
                                        if (deviceKey != null)
                                        {
                                            var returnDevice = new FlexCareLocalDevice();
                                            returnDevice.Model = (deviceKey.GetValue("Model") == null ? string.Empty : deviceKey.GetValue("Model").ToString());
                                            returnDevice.SerialNumber = (deviceKey.GetValue("SerialNumber") == null ? string.Empty : deviceKey.GetValue("SerialNumber").ToString());
                                            returnDevice.FlexCare = (deviceKey.GetValue("FlexCare") == null ? string.Empty : deviceKey.GetValue("FlexCare").ToString());
                                            returnDevice.ModelNumber = (deviceKey.GetValue("ModelNumber") == null ? string.Empty : deviceKey.GetValue("ModelNumber").ToString());
                                            returnDevice.DeviceType = (deviceKey.GetValue("DeviceType") == null ? String.Empty : deviceKey.GetValue("DeviceType").ToString());
                                            returnDevices.Add(keyName, returnDevice);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return returnDevices;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return returnDevices;
            }
        }

        #endregion

    }
}
