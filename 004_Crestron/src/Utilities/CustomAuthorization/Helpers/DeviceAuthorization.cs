/*
 * Decides whether a user may act on a device and which role applies to it. Both entry points take
 * a device id, or a MAC address rewritten into device-id form when key is "mac", then look the
 * device up through a cache backed by a device database query. Validate compares the device's
 * account, or its parent's, with the user's account and falls back to the dealer check.
 * GetUserRole applies a matching customer account's role for dealer users and any group access
 * level.
 */
using Crestron.Utilities.CustomAuthorization.Interfaces;
using Crestron.Utilities.CustomAuthorization.Models;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Crestron.Utilities.CustomAuthorization.Helpers
{
    public class DeviceAuthorization : IValidation, IUserRole
    {
        public string GetUserRole(dynamic user, object foundItem, string key = "")
        {
            // A "deviceid" value that fails the format check returns the user's current role
            // without any lookup; other keys skip the check.
            if (!key.Equals("mac"))
            {
                if (InValidDeviceId(key, foundItem))
                {
                    return user.Role;
                }
            }
            if(key.Equals("mac"))
            {
                foundItem = GetDeviceIdFromMacAddress(foundItem);
            }

            CachedDevice cachedDevice = GetCachedDevice(foundItem.ToString());

            // Only dealer users have their role replaced, and the first customer account matching
            // the device's account wins.
            if (cachedDevice != null && cachedDevice.AccountId != null && user.DealerUser != null && user.DealerUser)
            {
                foreach (var cAccount in user.CustomerAccounts)
                {
                    if (cAccount.CustomerAccountId.ToString() == cachedDevice.AccountId.ToString())
                    {
                        user.Role = cAccount.AccessRole;
                        break;
                    }
                }
            }

            if (cachedDevice != null && cachedDevice.GroupId != null)
            {
                // The group access level is applied whenever the device has a group, dealer or
                // not.
                GroupAuthorization.SetGroupAccessLevel(user, cachedDevice.GroupId.HasValue ? cachedDevice.GroupId.ToString() : null);
            }
            return user.Role;
        }

        public bool Validate(dynamic user, object foundItem, string key = "")
        {
            if (foundItem == null || foundItem.ToString() == string.Empty)
            {
                return false;
            }

            if (key.Equals("mac"))
            {
                foundItem = GetDeviceIdFromMacAddress(foundItem);
            }

            CachedDevice cachedDevice = GetCachedDevice(foundItem.ToString());

            if (cachedDevice == null)
            {
                return false;
            }

            // A device with no account of its own borrows its parent's account; if the parent is
            // missing or also unassigned, access is denied.
            if (cachedDevice.AccountId == null && cachedDevice.ParentCid != null)
            {
                CachedDevice parentCachedDevice = GetCachedDevice(cachedDevice.ParentCid);
                if ((parentCachedDevice != null && parentCachedDevice.AccountId != null))
                {
                    cachedDevice = parentCachedDevice;
                }
                else
                {
                    return false;
                }
            }

            // Both ids are compared as strings, so their runtime types need not match.
            if (cachedDevice.AccountId.ToString() == user.AccountId.ToString())
            {
                return true;
            }

            // Users with customer accounts get the dealer check's answer, so only the remaining
            // users reach the error log.
            if (user.CustomerAccounts != null)
            {
                return (bool)DealerAccountAuthorization.IsAuthorizedUser(user, cachedDevice.AccountId.ToString());
            }

            CrestronAuthorizeDIResolver.Log.Write(
                   string.Format("Authorization Error: Device {0} Account Id {1} doesn't match Account Id {2} of User {3}", foundItem.ToString(), cachedDevice.AccountId.ToString(), user.AccountId.ToString(), user.id.ToString())
                   , ""
                   , ""
                   , ""
                   , ""
                   , ""
                   , ""
                   , ""
                   , ""
                   , ""
                   , ""
                   , null
                   , Log.Severity.Error
                   , MessageDirection.NA);
            return false;
        }

        private static CachedDevice GetCachedDevice(string cid)
        {
            string cacheKey = "devicedb-Devices-'" + cid + "'";
            // The query in the factory supplies the value when the key is not already cached.
            var cachedDevice = CacheProvider.CacheService("StaticCacheConnectionString").GetOrAddValue(cacheKey, () =>
            {
                // Backslashes are doubled first so that the backslashes added before quotes are
                // not doubled in turn.
                string escapedCid = cid.Replace("\\", "\\\\").Replace("'", "\\'");
                var deviceQuery = "select d.cid, d.AccountId, d.GroupId, d.ParentInfo.ParentCid from Devices d Where d.cid= '" + escapedCid + "'";
                // Yields null when no device has that cid.
                return CrestronAuthorizeDIResolver.DeviceDB.Get<CachedDevice>("Devices", deviceQuery).ToList().FirstOrDefault<CachedDevice>();
            });
            return cachedDevice;
        }

        private static object GetDeviceIdFromMacAddress(object foundItem)
        {
            string mac = foundItem.ToString();
            // The class matches '.', '|', ':' and '-'; for example "AA:BB:CC:DD:EE:FF" becomes
            // "aa-bb-cc-dd-ee-ff_-1".
            string altDeviceId = new Regex("[.|:|-]").Replace(mac, "-").ToLower();
            foundItem = altDeviceId + "_-1";
            return foundItem;
        }

        private static bool InValidDeviceId(string key, object foundItem)
        {
            // Six alphanumeric pairs joined by hyphens, ending in "_-1".
            string validDeviceIdPattern = "^[a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}[-][a-zA-Z0-9]{2}_-1$";
            if (key.ToString().ToLower() == "deviceid")
            {
                if (!Regex.IsMatch(foundItem.ToString(), validDeviceIdPattern))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
