/*
 * Validates Active Directory credentials by binding a DirectoryEntry with them and running a user
 * search. A search that completes means the credentials were accepted. A second overload splits an
 * email address into user and domain first.
 */
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace Crestron.Net.Utils
{
    public class Authentication
    {

        public static bool AuthenticateAD(string strDomain, string strUser, string strPwd)
        {
            using (DirectoryEntry AD = new DirectoryEntry())
            {
                AD.Username = strUser;
                AD.Password = strPwd;
                AD.Path = strDomain;
                DirectorySearcher search = new DirectorySearcher(AD);
                search.Filter = "(objectclass=user)";
                try
                {
                    // A bind failure surfaces as a COMException from FindOne and yields false.
                    // Other exception types are not caught here.
                    search.FindOne();
                    return true;
                }
                catch (COMException ex)
                {
                    DbgTrace.TraceError("Exception on AuthenticateAD, err={0}", ex.Message);
                    return false;
                }
            }
        }

        public static bool AuthenticateAD(string strEmail, string strPwd)
        {

            try
            {
                int pos = strEmail.IndexOf('@');
                string user = strEmail.Substring(0, pos);
                int end = strEmail.EndsWith(".com", StringComparison.CurrentCultureIgnoreCase) ? strEmail.Length - 4 : strEmail.Length;
                // just use the domain name without .com
                string domain = strEmail.Substring(pos + 1, end - pos - 1);

                return AuthenticateAD(domain, user, strPwd);

            }
            catch (Exception sec)
            {
                DbgTrace.TraceError("Exception on AuthenticateAD, err={0}", sec.Message);

            }
            return false;

        }
    }
}
