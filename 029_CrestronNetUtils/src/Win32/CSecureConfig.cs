using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Crestron.Net.Utils;
using System.Runtime.InteropServices;
using System.IO;

namespace Crestron.Net.Utils.Win32
{
    /// <summary>
    /// The Single Global configuration class
    /// </summary>
    public class CSecureConfig
    {
        #region Members
        /// <summary>   Reads a string value from an ini file.   </summary>
        /// <returns>   The number of characters copied to the buffer.    </returns>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key,
           string def, StringBuilder retVal, int size, string filePath);

        /// <summary>   Default constructor.   </summary>
        public CSecureConfig()
        {
        }

        /// <summary>   Initializes the given by pass secure check.   </summary>
        /// <param name="byPassSSLCheck">   true if by pass SSL check.    </param>
        public virtual void init(bool byPassSSLCheck = false)
        {
            // init writes only static fields. The Get methods return the field defaults until it
            // has run.
            string dir = "";
            string file = "";
            string tmp = "";
     
            try
            {
                // Bypassing skips both Secure.ini files and forces CA mode. SelfSignCheck is left
                // as it was.
                if (byPassSSLCheck == false)
                {
                    tmp = string.Empty;
                    tmp = Environment.GetEnvironmentVariable("CRESTRON_SETTINGS");
                    // Only null counts as unset here. An empty variable gives the path
                    // "\\Secure.ini" at the root of the current drive.
                    if (tmp == null)
                    {
                        tmp = "D:\\SETTINGS\\";
                    }
                    tmp = tmp + "\\Secure.ini";
                    string m_Mode = CSecureConfig.IniReadValue("Secure", "SSL", tmp, "0");
                    if (m_UserSettingPath.Length > 0)
                    {
                        string user = UserSettingPath + "\\Secure.ini";
                        // The machine value is passed as the default, so the user Secure.ini
                        // overrides it only when that file has its own Secure/SSL key.
                        m_Mode = CSecureConfig.IniReadValue("Secure", "SSL", user, m_Mode);
                    }
                    // Any mode other than "0", "S" or "C" leaves the three flags at their previous
                    // static values and still goes on to the certificate lookup.
                    if (m_Mode == "0")
                    {
                        DbgTrace.TraceAlways("SSL mode is Off");
                        SSLEnable = false;
                        SSLCAEnable = false;
                        // Mode "0" returns before the certificate lookup, so SignCert, SelfCert
                        // and both Have flags keep whatever they held before.
                        return;
                    }
                    else if (m_Mode == "S")
                    {
                        DbgTrace.TraceAlways("SSL mode is Self Sign");
                        SSLEnable = true;
                        SSLCAEnable = false;
                        // Only self-signed mode clears SelfSignCheck. CA mode and the bypass leave
                        // it unchanged.
                        SelfSignCheck = false;
                    }
                    else if (m_Mode == "C")
                    {
                        DbgTrace.TraceAlways("SSL mode is CA Sign");
                        SSLEnable = true;
                        SSLCAEnable = true;
                    }
                }
                else
                {
                    SSLEnable = true;
                    SSLCAEnable = true;
                }
            }
            catch (Exception err)
            {
                // A failure here is only logged. The certificate lookup still runs with the flags
                // as they stood.
                DbgTrace.TraceError("Failed to proc CSecureConfig.Init while reading Secure.ini file msg, err={ 0 } file{ 1}", err.Message.ToString());
            }
            tmp = string.Empty;

            try
            {
                // This is empty when CRESTRON_CERT is unset, so the file name then resolves
                // against the working directory.
                dir = GetDefaultCertDir();
                if (m_UserCertPath.Length > 0)
                {
                    dir = m_UserCertPath;
                    // The user directory replaces the default one and needs its separator added
                    // here, because GetDefaultCertDir already ends its result with one.
                    dir = dir + "\\";
                }

                file = GetDefault("DEFAULT_WIN_CERT_FILE", "srv_cert.pfx");
                SignCert = dir + file;
                HaveSignCert = File.Exists(SignCert);
                if (HaveSignCert == false)
                {
                    DbgTrace.TraceAlways("Didn't find a Sign Cert will check for Self sign cert");
                    dir = GetFirmwareDir();
                    // The first lookup already returned this name, so the self-signed file
                    // normally has the same name as the signed one and only the directory differs.
                    // With a user cert path set, both resolve to the same file.
                    file = GetDefault("DEFAULT_WIN_CERT_FILE", file);
                    if (m_UserCertPath.Length > 0)
                    {
                        dir = m_UserCertPath;
                        dir = dir + "\\";
                    }
                    SelfCert = dir + file;
                    HaveSelfCert = File.Exists(SelfCert);
                    
                    try
                    {
                        X509Certificate2 cert;
                        // The certificate is built only to prove the password opens the file, and
                        // is then dropped. This also runs when the file was not found, so a
                        // missing self-signed certificate resets the password to the default too.
                        cert = new X509Certificate2(SelfCert, GetCertViewKey());
                    }
                    catch (Exception err)
                    {                   
                        DbgTrace.TraceAlways("Failed to Verify Key with Self Sign Cert. Will revert to default key, err={0}",err.Message.ToString());
                        // The default password is set without being tried against any file, so a
                        // later load with it can still fail.
                        m_CertViewKey = "<DEFAULT_CERT_KEY>";
                    }

                    if (HaveSelfCert)
                    {
                        DbgTrace.TraceAlways("Will use and founded Self Sign Cert");
                    }
                    else
                    {
                        DbgTrace.TraceAlways("Didn't Find Self Sign Cert");
                    }
                }
                else
                {
                    try
                    {
                        X509Certificate2 cert;
                        cert = new X509Certificate2(SignCert, GetCertViewKey());
                    }
                    catch (Exception err)
                    {
                        DbgTrace.TraceAlways("Failed to Verify Key with  Sign Cert. Will revert to default key and SelfSignCert , err={0}", err.Message.ToString());
                        m_CertViewKey = "<DEFAULT_CERT_KEY>";
                        // The self-signed certificate is marked present without a File.Exists
                        // check, so a caller can still find no file at SelfCert.
                        HaveSelfCert = true;
                        HaveSignCert = false;
                        // This builds the same self-signed path as the other branch: the firmware
                        // directory, or the user cert path when one is set.
                        dir = GetFirmwareDir();
                        file = GetDefault("DEFAULT_WIN_CERT_FILE", file);
                        if (m_UserCertPath.Length > 0)
                        {
                            dir = m_UserCertPath;
                            dir = dir + "\\";
                        }
                        SelfCert = dir + file;
                    }
                    // This message is logged even when the signed certificate failed and the
                    // self-signed one was chosen instead.
                    if (m_UserCertPath.Length > 0)
                    {
                        DbgTrace.TraceAlways("Founded a Cert, in a user define directory");
                    }
                    else
                    {
                        DbgTrace.TraceAlways("Founded Sign Cert");
                    }
                }

            }
            catch (Exception err)
            {
                DbgTrace.TraceError("Failed to proc CSecureConfig.Init while trying to load cert msg, err={ 0 } file{ 1}", err.Message.ToString());
            }
        }

        /// <summary>   Ini read value.   </summary>
        /// <param name="Section">      The section.    </param>
        /// <param name="Key">          The key.    </param>
        /// <param name="path">         Full pathname of the file.   </param>
        /// <param name="defaultValue"> The default value.    </param>
        /// <returns>   The value read, or the default value.    </returns>
        public static string IniReadValue(string Section, string Key, string path, string defaultValue)
        {
            StringBuilder temp = new StringBuilder(255);
            // The API returns the default when the file or key is missing. Values longer than 254
            // characters are cut, because the size counts the terminating null.
            CSecureConfig.GetPrivateProfileString(Section, Key, defaultValue, temp, 255, path);
            return temp.ToString();

        }

        /// <summary>   Gets the default.   </summary>
        /// <param name="name">         The key name.    </param>
        /// <param name="defaultValue"> The default value.    </param>
        /// <returns>   The default.    </returns>
        public static string GetDefault(string name, string defaultValue)
        {
            string dir = string.Empty;
            // Unlike GetFirmwareDir, an unset variable falls back to a fixed directory here. An
            // empty one does not, and gives a path at the drive root.
            dir = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
            if (dir == null)
            {
                dir = "c:\\crestron\\bin";
            }
            dir = dir + "\\SecureDEFAULT.ini";
            string tmp = CSecureConfig.IniReadValue("Secure", name, dir, defaultValue);
            // m_UserCertPath is passed as the ini file path itself, and a value found there
            // replaces the SecureDEFAULT.ini one.
            if (m_UserCertPath.Length > 0)
            {
                tmp = CSecureConfig.IniReadValue("Secure",name, m_UserCertPath, tmp);
            }
            return tmp;
        }

        /// <summary>   Gets the default certificate dir.   </summary>
        /// <returns>   The default certificate dir.    </returns>
        public static string GetDefaultCertDir()
        {
            string dir = "";
            string tmp = "";
            tmp = Environment.GetEnvironmentVariable("CRESTRON_CERT");
            // An empty variable counts as unset and gives "", so callers then build paths relative
            // to the working directory.
            if (!string.IsNullOrEmpty(tmp))
            {
                dir = tmp;
                dir = dir + "\\";
                return dir;
            }

            return dir;
        }

        /// <summary>   Gets the firmware dir.   </summary>
        /// <returns>   The firmware dir.    </returns>
        public static string GetFirmwareDir()
        {
            string dir = "";
            string tmp = "";
            tmp = Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
            // This returns "" when the variable is unset or empty, while GetDefault uses its own
            // fallback directory for the same variable.
            if (!string.IsNullOrEmpty(tmp))
            {
                dir = tmp;
                dir = dir + "\\";
                return dir;
            }

            return dir;
        }

        /// <summary>   Reads a file.   </summary>
        /// <param name="filePath"> Full pathname of the file.   </param>
        /// <returns>   The file.    </returns>
       public static byte[] ReadFile(string filePath)  
        {  
            byte[] buffer = null; 
            FileStream fs = null;  
            try  
            {  
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read); 

                int length = (int)fs.Length;  // get file length  
                buffer = new byte[length];    // creates buffer for reading
                int count;                          
                int sum = 0;                          

               
                // Read may return fewer bytes than asked, so the loop continues until the buffer
                // is full and Read returns 0.
                while ((count = fs.Read(buffer, sum, length - sum)) > 0) 
                    sum += count;      

                fs.Close();  
            }  
            catch (FileNotFoundException ex)  
            {  
                DbgTrace.TraceError("Failed to proc CSecureConfig.ReadFile msg, err={0}", ex.Message.ToString());

            }  
            catch (Exception ex)  
            {  
                DbgTrace.TraceError("Exception Error= {0}", ex.ToString());  
            }  
              
            // This is null when the file cannot be opened; the error is only logged.
            return buffer;  
        }

        /// <summary>   Gets describe If self sign check. </summary>
        /// <returns>   true if self sign check.    </returns>
        public static bool GetSelfSignCheck()
        {
            return m_bSelfSignCheck;
        }
        /// <summary>   Gets if SSL is Enabled.   </summary>
        /// <returns>   true if SSL is enabled, false if not.   </returns>
        public static bool GetSSLEnable()
        {
            return m_bSSLEnable;
        }
        /// <summary>   Gets describe If SSL is a CA Sign certificate. </summary>
        /// <returns>   true if SSL ca enable.    </returns>
        public static bool GetSSLCAEnable()
        {
            return m_bSSLCAEnable;
        }
        /// <summary>   Gets the certificate view key.   </summary>
        /// <returns>   The certificate view key.    </returns>
        public static string GetCertViewKey()
        {
            return m_CertViewKey;
        }
        /// <summary>   Gets the sign certificate.   </summary>
        /// <returns>   The sign cert.    </returns>
        public static string GetSignCert()
        {
            return m_SignCert;
        }
        /// <summary>   Gets the self certificate.   </summary>
        /// <returns>   The self cert.    </returns>
        public static string GetSelfCert()
        {
            return m_SelfCert;
        }
        /// <summary>   Gets or sets the crypt key.   </summary>
        /// <returns>   true if crypt key, false if not.    </returns>
        public static bool CryptKey
        {
            get
            {
                return m_bCryptKey;
            }
            set
            {
                m_bCryptKey = value;
            }
        }
        /// <summary>   Gets or sets the pathname of the user setting file.   </summary>
        /// <returns>   The full pathname of the user setting file.    </returns>
        public static string UserSettingPath
        {
            get
            {
                return m_UserSettingPath;
            }
            set
            {
                m_UserSettingPath = value;
            }
        }
        /// <summary>   Gets or sets the full pathname of the user cert file.   </summary>
        /// <returns>   The full pathname of the user cert file.    </returns>
        public static string UserCertPath
        {
            get
            {
                return m_UserCertPath;
            }
            set
            {
                m_UserCertPath = value;
            }
        }
        /// <summary>   Gets or sets describe The certificate view key.   </summary>
        /// <returns>   The certificate view key.    </returns>
        public static string CertViewKey
        {
            get
            {
                return m_CertViewKey;
            }
            set
            {
                m_CertViewKey = value;
            }
        }
        /// <summary>   Gets or sets the full pathname of the self certificate file.   </summary>
        /// <returns>   The full pathname of the self certificate file.    </returns>
        public static string SelfCert
        {
            get
            {
                return m_SelfCert;
            }
            set
            {
                m_SelfCert = value;
            }
        }
        /// <summary>   Gets or sets the full pathname of the sign certificate file.   </summary>
        /// <returns>   The full pathname of the sign certificate file.    </returns>
        public static string SignCert
        {
            get
            {
                return m_SignCert;
            }
            set
            {
                m_SignCert = value;
            }
        }
        /// <summary>   Gets or sets a value indicating whether this object have self certificate.   </summary>
        /// <returns>   true if have self cert, false if not.    </returns>
        public static bool HaveSelfCert
        {
            get
            {
                return m_bHaveSelfCert;
            }
            set
            {
                m_bHaveSelfCert = value;
            }
        }
        /// <summary>   Gets or sets a value indicating whether this object have sign certificate.   </summary>
        /// <returns>   true if have sign cert, false if not.    </returns>
        public static bool HaveSignCert
        {
            get
            {
                return m_bHaveSignCert;
            }
            set
            {
                m_bHaveSignCert = value;
            }
        }
        /// <summary>   Gets or sets a value indicating whether SSL is a CA sign certificate.   </summary>
        /// <returns>   true if SSL ca enable, false if not.    </returns>
        public static bool SSLCAEnable
        {
            get
            {
                return m_bSSLCAEnable;
            }
            set
            {
                m_bSSLCAEnable = value;
            }
        }
        /// <summary>   Gets or sets a value indicating whether SSL is enabled.   </summary>
        /// <returns>   true if SSL enable, false if not.    </returns>
        public static bool SSLEnable
        {
            get
            {
                return m_bSSLEnable;
            }
            set
            {
                m_bSSLEnable = value;
            }
        }
        /// <summary>   Gets or sets a value indicating whether self sign check.   </summary>
        /// <returns>   true if self sign check, false if not.    </returns>
        public static bool SelfSignCheck
        {
            get
            {
                return m_bSelfSignCheck;
            }
            set
            {
                m_bSelfSignCheck = value;
            }
        }

        #endregion Members 

        #region Fields
        // shared globals

        private static bool m_bSelfSignCheck=false;
        /// <summary>
        /// All state is static, so every instance and every init call share and overwrite one
        /// configuration.
        /// </summary>
        private static bool m_bSSLEnable=false;
        private static bool m_bSSLCAEnable = false;

        private static bool m_bHaveSignCert = false;
        private static bool m_bHaveSelfCert = false;
        private static string m_SignCert = "";
        private static string m_SelfCert = "";
        private static string m_CertViewKey = "";
        private static string m_UserSettingPath = "";
        private static string m_UserCertPath = "";
        private static bool m_bCryptKey = false;
        #endregion Fields
    }
}
