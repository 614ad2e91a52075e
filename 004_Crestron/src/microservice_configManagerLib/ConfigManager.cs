/*
 * Loads settings into a string dictionary, replacing any value equal to the marker
 * [Getfromkeyvault] with a secret read from Azure Key Vault. The NameValueCollection constructor
 * walks every key and blocks on GetSecretFromKeyVault for marked ones, using the
 * keyVaultServiceURL entry from the same collection. CheckKeyVaultValue applies the same
 * substitution to a single value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Microsoft.Azure.Services.AppAuthentication;
using Microsoft.Azure.KeyVault;
using System.Text.RegularExpressions;

namespace microservice_configManagerLib
{
    /// <summary>
    /// This is a class meant to manage the setting.  Specifically, it will read the settings. typically from addSetting elements in the web.config, but
    /// you can also pass it a name value collection of the settings
    /// It also exposes an AppSettings[string] interface, which you can use to access the settings
    /// </summary>
    public class ConfigManager : IConfigManager
    {
        public Dictionary<string, string> AppSettings { get; set; }

        /// <summary>
        /// Returns an empty string for an absent key instead of throwing. The indexer is read-only,
        /// so changes go through AppSettings.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (AppSettings.ContainsKey(key))
                {
                    return AppSettings[key];
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Basic constructor: initialized AppSettings dictionary
        /// </summary>
        public ConfigManager()
        {
            AppSettings = new Dictionary<string, string>();
        }

        /// <summary>
        /// This constructor loads a NameValueCollection of parameters, typically from app.config / applicationSettings /appSettings section
        /// </summary>
        /// <param name="Parameters"></param>
        public ConfigManager(NameValueCollection Parameters):this()
        {
            var getfromkeyvault = "[Getfromkeyvault]";
            var keyvaulturl = Parameters.Get("keyVaultServiceURL");
            foreach (var key in Parameters.Keys)
            {
                var cvalue = "";
                if (Parameters[(string)key] == getfromkeyvault)
                {
                    // Blocks on Result, so the constructor does not return until each marked
                    // secret is fetched. A failed fetch surfaces as an AggregateException and
                    // aborts construction.
                    var t = Task<string>.Run(async () => await GetSecretFromKeyVault((string)key, keyvaulturl));
                    Task.WhenAll(t).ConfigureAwait(false);
                    cvalue = t.Result;
                }
                else
                {
                    cvalue = Parameters[(string)key];
                }
                AppSettings[(string)key] = cvalue;
            }

        }
        

        public static async Task<string> GetSecretFromKeyVault(string SecretName, string keyVaultServiceURL)
        {
            string rtn = string.Empty;
            try
            {
                var azureServiceTokenprovier = new AzureServiceTokenProvider(null, "https://login.microsoftonline.com/");
                // Replaces each dot, pipe, colon, backslash, slash or underscore with a hyphen;
                // for example, ida:ClientId becomes ida-ClientId.
                SecretName = Regex.Replace(SecretName, @"[.|:|\\|/|_]", "-");
                KeyVaultClient keyVaultClient = new KeyVaultClient(new KeyVaultClient.AuthenticationCallback(azureServiceTokenprovier.KeyVaultTokenCallback), new System.Net.Http.DelegatingHandler[0]);
                // Retries up to five times, with exponential backoff between 1 and 16 seconds and
                // a 2-second delta, on errors that the HTTP status strategy treats as transient.
                keyVaultClient.SetRetryPolicy(new Microsoft.Rest.TransientFaultHandling.RetryPolicy<Microsoft.Rest.TransientFaultHandling.HttpStatusCodeErrorDetectionStrategy>
                (
                    new Microsoft.Rest.TransientFaultHandling.ExponentialBackoffRetryStrategy(5, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(16), TimeSpan.FromSeconds(2))
                ));
                // The base URL is joined directly to "secrets/", so it must end with a slash.
                var secret = await keyVaultClient.GetSecretAsync(keyVaultServiceURL + "secrets/" + SecretName);
                // A secret stored as two double-quote characters is returned as an empty string.
                if (secret.Value == "\"\"")
                {
                    rtn = string.Empty;
                }
                else
                {
                    rtn = secret.Value;
                }
            }
            catch
            {
                throw;
            }
            return rtn;
        }

        /// <summary>
        /// Returns value unchanged unless it equals the marker. In that case, name is converted and
        /// fetched as a constructor key would be, blocking until the secret arrives.
        /// </summary>
        public static string CheckKeyVaultValue(string name, string value, string keyvaulturl)
        {
            var getfromkeyvault = "[Getfromkeyvault]";

            if (value == getfromkeyvault)
            {
                var t = Task<string>.Run(async () => await GetSecretFromKeyVault(name, keyvaulturl));
                Task.WhenAll(t).ConfigureAwait(false);
                value = t.Result;
            }

            return value;
        }

        
    }
}
