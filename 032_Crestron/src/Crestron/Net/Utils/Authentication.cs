/*
 * Checks a user name and password against a directory by binding a DirectoryEntry with those
 * credentials and running one user search. A failed bind or search surfaces as a COMException,
 * which is logged and turns the result into false. The two-argument overload splits an email-style
 * string into a user part and a domain part, then forwards them to the three-argument overload.
 */
using System;
using System.DirectoryServices; 

namespace Crestron.Net.Utils
{
    public class Authentication
    {
        public static bool AuthenticateAD(string strDomain, string strUser, string strPwd)
        {
            bool bProvide = false;
            using (DirectoryEntry entry = new DirectoryEntry())
            {
                entry.Username = strUser;
                entry.Password = strPwd;

                entry.Path = strDomain;
                DirectorySearcher searcher = new DirectorySearcher(entry);

                // The search result is discarded, so success means only that FindOne completed
                // without throwing.
                searcher.Filter = "(objectclass=user)";
                try
                {
                    searcher.FindOne();
                    bProvide = true;
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    int dwErrorCode = ex.ErrorCode;
                    DbgTrace.TraceError("Exception on AuthenticateAD, err={0}", ex.Message);
                }
            }
            return bProvide;
        }

        public static bool AuthenticateAD(string strEmail, string strPwd)
        {
            try
            {
                int iPos = strEmail.IndexOf('@');
                string strPreAtMark = strEmail.Substring(0, iPos);

                int iComPos = strEmail.EndsWith(".com", StringComparison.CurrentCultureIgnoreCase ) ? strEmail.Length - 4 : strEmail.Length;
                string strPostAtMark = strEmail.Substring(iPos + 1, iComPos - iPos - 1);

                return AuthenticateAD( strPostAtMark, strPreAtMark, strPwd);
            }
            catch (System.Exception ex)
            {
                DbgTrace.TraceError("Exception on AuthenticateAD, err={0}", ex.Message);
            }
            return false;
        }

    }
}
