/*
 * Manages Windows Firewall access for an application in two ways. netsh commands, run through a
 * shared CommandProcess, add or delete an inbound allow rule named Flex-InfoGatherTool. The
 * HNetCfg COM objects list, grant and remove authorized applications on the current profile, and
 * look up rules by name. One instance is created lazily through Instance, and its constructor
 * leaves fwMgr null if creating the manager fails with any caught exception. The authorization
 * methods check IsFirewallInstalled before touching fwMgr and throw FirewallHelperException when
 * it is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using NetFwTypeLib;

namespace FlexInfoTool
{
    public class FirewallHelper
    {
        /// <summary>
        /// Single shared instance, created on the first read of Instance.
        /// </summary>
        private static FirewallHelper instance;
        /// <summary>
        /// Null when the COM firewall manager could not be created; every use of fwMgr below is
        /// guarded by IsFirewallInstalled first.
        /// </summary>
        private INetFwMgr fwMgr;

        public static FirewallHelper Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so two threads reading
                // Instance at once still get one object.
                lock (typeof(FirewallHelper))
                {
                    if (instance == null)
                    {
                        instance = new FirewallHelper();
                    }
                    return instance;
                }
            }
        }

        private CommandProcess cmdExecute = new CommandProcess();

        private FirewallHelper()
        {            
            //Instantiate a firewall manager object
            Type typeofFWMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr");
            // Stays null if the ProgID is not registered or if creation throws one of the caught
            // exceptions.
            fwMgr = null;
            if (typeofFWMgr != null)
            {
                try
                {
                    fwMgr = (INetFwMgr)Activator.CreateInstance(typeofFWMgr);
                }
                catch (ArgumentException) { }
                catch (NotSupportedException) { }
                catch (System.Reflection.TargetInvocationException) { }
                catch (MissingMethodException) { }
                catch (MethodAccessException) { }
                catch (MemberAccessException) { }
                catch (InvalidComObjectException) { }
                catch (COMException) { }
                catch (TypeLoadException) { }
            }
        }

        public void AddFirewallRule(string AppPath)
        {
            // The executable must exist, or this throws before netsh runs. The path goes inside
            // double quotes in the argument string, e.g. program="C:\Tools\app.exe", so spaces in
            // it stay part of one value.
            if (File.Exists(AppPath))
            {
                var cmdArguments = "advfirewall firewall add rule name=\"Flex-InfoGatherTool\" program=\"" + AppPath + "\" dir=in action=allow";
                cmdExecute.CmdError += CmdExecute_CmdError;
                cmdExecute.StartCommandProcess("netsh.exe", cmdArguments);
            }
            else
            {
                throw new Exception("Firewall Add - Application does not exist");
            }
        }

        public void DelFirewallRule()
        {
            // netsh removes rules by name and deletes every rule that matches, so this undoes
            // AddFirewallRule without needing the program path.
            var cmdArguments = "advfirewall firewall delete rule name=\"Flex-InfoGatherTool\"";
            cmdExecute.CmdError += CmdExecute_CmdError;
            cmdExecute.StartCommandProcess("netsh.exe", cmdArguments);
        }
        
        /// <summary>
        /// Empty handler: errors reported by netsh are dropped and never reach the caller.
        /// </summary>
        private void CmdExecute_CmdError(object sender, CmdErrorEventArgs e)
        {
        }

        public bool IsFirewallInstalled
        {
            get
            {
                // True only when the manager, its local policy and its current profile are all
                // non-null; the other members rely on this before dereferencing that chain.
                if (fwMgr != null &&
                    fwMgr.LocalPolicy != null &&
                    fwMgr.LocalPolicy.CurrentProfile != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Is Firewall enabled
        /// </summary>
        public bool IsFirewallEnabled
        {
            get
            {
                // && short-circuits, so FirewallEnabled is read only after IsFirewallInstalled has
                // shown that CurrentProfile is non-null.
                if (IsFirewallInstalled &&
                    fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns whether the current Firewall profile can have
        /// application authorizations.
        /// </summary>
        public bool AppAuthorizationsAllowed
        {
            get
            {
                // The profile reports ExceptionsNotAllowed, so it is negated here; a profile that
                // forbids exceptions yields false.
                if (IsFirewallInstalled &&
                    !fwMgr.LocalPolicy.CurrentProfile.ExceptionsNotAllowed)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Authorized the application.
        /// </summary>
        public void GrantAuthorization(string applicationFullPath, string appName)
        {
            // Checks run in order: null arguments, blank path, invalid characters, relative path,
            // missing file, no firewall, then exceptions forbidden, and the first check that fails
            // throws. Adding is skipped when the path is already authorized, so repeat calls add
            // nothing.
            if (applicationFullPath == null)
                throw new ArgumentNullException("applicationFullPath");
            if (appName == null)
                throw new ArgumentNullException("appName");
            if (applicationFullPath.Trim().Length == 0)
                throw new ArgumentException(
                    "applicationFullPath must not be blank");
            if (applicationFullPath.Trim().Length == 0)
                throw new ArgumentException(
                    "appName must not be blank");
            if (applicationFullPath.IndexOfAny(Path.GetInvalidPathChars())
                != -1)
                throw new ArgumentException(
                    "applicationFullPath" +
                    " must not contain invalid path characters");
            // IsPathRooted accepts C:\Tools\app.exe but rejects app.exe and Tools\app.exe.
            if (!Path.IsPathRooted(applicationFullPath))
                throw new ArgumentException(
                    "applicationFullPath is not an absolute path");

            if (!File.Exists(applicationFullPath))
                throw new FileNotFoundException(
                    "File does not exist", applicationFullPath);

            if (!IsFirewallInstalled)
                throw new FirewallHelperException(
                    "Cannot grant authorization: Firewall is not installed.");

            if (!AppAuthorizationsAllowed)
                throw new FirewallHelperException(
                    "Application exemptions are not allowed.");

            // HasAuthorization repeats the argument and firewall checks before it scans the
            // current list.
            if (!HasAuthorization(applicationFullPath))
            {
                //Instantiate an Authorized Application object
                Type typeofAuthorizedApp = Type.GetTypeFromProgID(
                    "HNetCfg.FwAuthorizedApplication");
                INetFwAuthorizedApplication authorizedApplication = null;

                if (typeofAuthorizedApp != null)
                {
                    try
                    {
                        authorizedApplication =
                            (INetFwAuthorizedApplication)Activator.CreateInstance(
                            typeofAuthorizedApp);
                    }
                    catch (ArgumentException) { }
                    catch (NotSupportedException) { }
                    catch (System.Reflection.TargetInvocationException) { }
                    catch (MissingMethodException) { }
                    catch (MethodAccessException) { }
                    catch (MemberAccessException) { }
                    catch (InvalidComObjectException) { }
                    catch (COMException) { }
                    catch (TypeLoadException) { }
                }
                // Any caught creation failure leaves the object null, and that is reported here as
                // a FirewallHelperException.
                if (authorizedApplication == null)
                    throw new FirewallHelperException(
                        "Could not grant authorization: can't " +
                        "create INetFwAuthorizedApplication instance.");
                authorizedApplication.Name = appName;
                authorizedApplication.ProcessImageFileName =
                    applicationFullPath;
                fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(
                    authorizedApplication);
            }
        }

        /// <summary>
        /// Removes an application from the list of authorized applications.
        /// </summary>
        /// <param name="applicationFullPath">This is the fully qualified 
        /// path to the application executable.</param>
        public void RemoveAuthorization(string applicationFullPath)
        {
            // The executable must still exist on disk, because File.Exists is checked before the
            // firewall is consulted. If the path is not authorized, nothing is removed and no
            // error is raised.
            if (applicationFullPath == null)
                throw new ArgumentNullException("applicationFullPath");
            if (applicationFullPath.Trim().Length == 0)
                throw new ArgumentException(
                    "applicationFullPath must not be blank");
            if (applicationFullPath.IndexOfAny(Path.GetInvalidPathChars())
                != -1)
                throw new ArgumentException(
                    "applicationFullPath" +
                    " must not contain invalid path characters");
            if (!Path.IsPathRooted(applicationFullPath))
                throw new ArgumentException(
                    "applicationFullPath is not an absolute path");

            if (!File.Exists(applicationFullPath))
                throw new FileNotFoundException(
                    "File does not exist", applicationFullPath);

            if (!IsFirewallInstalled)
                throw new FirewallHelperException(
                    "Cannot remove authorization: Firewall is not installed.");

            // Remove is given the path itself, the same value that was stored as
            // ProcessImageFileName when the application was granted.
            if (HasAuthorization(applicationFullPath))
                fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Remove(
                    applicationFullPath);
        }

        /// <summary>
        /// Returns whether an application is in the list of authorized 
        /// applications.
        /// </summary>
        /// <param name="applicationFullPath">This is the fully qualified 
        /// path to the application executable.</param>
        public bool HasAuthorization(string applicationFullPath)
        {
            // Same validation as GrantAuthorization apart from appName, followed by a linear scan
            // of GetAuthorizedAppPaths.
            if (applicationFullPath == null)
                throw new ArgumentNullException("applicationFullPath");
            if (applicationFullPath.Trim().Length == 0)
                throw new ArgumentException(
                    "applicationFullPath must not be blank");
            if (applicationFullPath.IndexOfAny(Path.GetInvalidPathChars())
                != -1)
                throw new ArgumentException(
                    "applicationFullPath" +
                    " must not contain invalid path characters");
            if (!Path.IsPathRooted(applicationFullPath))
                throw new ArgumentException(
                    "applicationFullPath is not an absolute path");

            if (!File.Exists(applicationFullPath))
                throw new FileNotFoundException(
                    "File does not exist.", applicationFullPath);

            if (!IsFirewallInstalled)
                throw new FirewallHelperException(
                    "Cannot remove authorization: Firewall is not installed.");

            foreach (string appPath in GetAuthorizedAppPaths())
            {
                // The comparison ignores case because ToLower is applied to both sides, so
                // C:\APP\X.EXE matches c:\app\x.exe; a path that differs in any other way, such as
                // a trailing space, does not match.
                if (appPath.ToLower() == applicationFullPath.ToLower())
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns a collection of authorized application paths.
        /// </summary>
        /// <returns>ArrayList of authorized application paths.</returns>
        public ICollection GetAuthorizedAppPaths()
        {
            // Copies each authorized application's ProcessImageFileName into a new ArrayList, so
            // the caller gets a snapshot of strings rather than the live COM collection; a profile
            // with no authorized applications gives an empty list.
            if (!IsFirewallInstalled)
                throw new FirewallHelperException(
                    "Cannot remove authorization: Firewall is not installed.");

            ArrayList paths = new ArrayList();
            foreach (INetFwAuthorizedApplication app in
                fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications)
            {
                paths.Add(app.ProcessImageFileName);
            }
            return paths;
        }

        public List<INetFwRule> GetFirewallRules(string RuleName)
        {
            // Uses the HNetCfg.FwPolicy2 object instead of fwMgr, so this method never consults
            // IsFirewallInstalled.
            INetFwPolicy2 fw = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            List<INetFwRule> OutRule = new List<INetFwRule>();

            foreach (INetFwRule rule in fw.Rules)
            {
                // Exact, case-sensitive name match. Rule names need not be unique, so several
                // rules can be returned, and an empty list means none matched.
                if (rule.Name == RuleName)
                {
                    OutRule.Add(rule);
                }
            }

            return OutRule;
        }

    }

    /// <summary>
    /// Raised for problems with the firewall's state, as opposed to the argument and file
    /// exceptions thrown for bad paths.
    /// </summary>
    public class FirewallHelperException : Exception
    {
        public FirewallHelperException(string message) : base(message) { }
    }
}
