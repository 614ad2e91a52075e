/*
 * Reads and writes a text format in which rows end with a carriage return, fields end with a tab
 * and each field is a key:value pair. DeSerialize splits the text and hands each pair to
 * PopulateVars, which fills the current row or the shared table properties and action list.
 * Serialize writes the same state back out as a header row, one row per entry, a properties row
 * and the action IDs. The rows and action list only grow, so a second DeSerialize call adds to
 * what the first stored.
 */
using System;
using System.Collections.Generic;

namespace Crestron.UtsSlaveMgr
{
    public class CIpTable
    {
        public List<CIpTableRow> AllRows = new List<CIpTableRow>();
        public CIpTableProp IpTablePro = new CIpTableProp();

        /// <summary>
        /// Filled from rowActionID keys and written back as one field per ID at the end of
        /// Serialize.
        /// </summary>
        public List<string> IptActionList = new List<string>();

        /// <summary>
        /// Set true by PopulateVars for any recognized key and set false only when parsing throws;
        /// DeSerialize does not reset it when it starts.
        /// </summary>
        public bool validMessage = false;

        public void DeSerialize(string strFromFw)
        {
            try
            {
                string[] strRows = strFromFw.Split('\r');

                foreach (string row in strRows)
                {
                    CIpTableRow rowFromFw = new CIpTableRow();

                    bool bEmptyRow = true;

                    string[] rowJoins = row.Split('\t');

                    foreach (string join in rowJoins)
                    {
                        string[] joinKeyValue = join.Split(':');

                        // A value containing a colon splits into more than two parts, so the whole
                        // pair is skipped rather than truncated.
                        if (joinKeyValue.Length == 2)
                        {
                            PopulateVars(joinKeyValue[0], joinKeyValue[1], ref rowFromFw);

                            bEmptyRow = false;
                        }
                    }

                    // Property and action rows set no port, so dwPort stays 0 and they never enter
                    // AllRows even though they are not empty.
                    if (bEmptyRow == false && rowFromFw.dwPort > 0)
                    {
                        AllRows.Add(rowFromFw);
                    }
                }
            }
            catch (Exception)
            {
                // Rows added before the exception stay in AllRows.
                validMessage = false;
            }
        }

        public string Serialize()
        {

            string serialJoin = "";

            AddFieldValue(ref serialJoin, "MessageFromSlave", "0");

            AddNewRow(ref serialJoin);

            foreach (CIpTableRow row in AllRows)
            {

                // A null row field is written with an empty value, and wConnStatus is not written
                // at all.
                if (row.wIPId != null)
                {
                    AddFieldValue(ref serialJoin, "wIPId", row.wIPId.ToString());
                }
                else
                {
                    AddFieldValue(ref serialJoin, "wIPId", "");
                }

                if (row.ptsServerAddr != null)
                {
                    AddFieldValue(ref serialJoin, "ptsServerAddr", row.ptsServerAddr.ToString());
                }
                else
                {
                    AddFieldValue(ref serialJoin, "ptsServerAddr", "");
                }

                if (row.sDeviceId != null)
                {
                    AddFieldValue(ref serialJoin, "sDeviceId", row.sDeviceId.ToString());
                }
                else
                {
                    AddFieldValue(ref serialJoin, "sDeviceId", "");
                }

                AddFieldValue(ref serialJoin, "dwPort", row.dwPort.ToString());

                AddNewRow(ref serialJoin);
            }

            //ip table propeties
            AddFieldValue(ref serialJoin, "bSSL", IpTablePro.bSSL.ToString());
            // Unlike row fields, null credentials are written as the literal text null, which
            // DeSerialize would read back as that string.
            AddFieldValue(ref serialJoin, "sUserName", IpTablePro.sUserName == null ? "null" : IpTablePro.sUserName.ToString());
            AddFieldValue(ref serialJoin, "sPassword", IpTablePro.sPassword == null ? "null" : IpTablePro.sPassword.ToString());

            AddNewRow(ref serialJoin);

            //rowAction mechanisim
            if (IptActionList.Count > 0)
            {
                // All IDs go on one last line with no carriage return after it.
                foreach (string action in IptActionList)
                {
                    AddFieldValue(ref serialJoin, "rowActionID", action);
                }
            }

            return serialJoin;
        }

        /// <summary>
        /// Keys match exactly and case-sensitively; unknown keys are ignored here but still make
        /// the row count as non-empty in DeSerialize.
        /// </summary>
        private void PopulateVars(string k, string v, ref CIpTableRow r)
        {
            if ("sDeviceId" == k)
            {
                r.sDeviceId = v;
                validMessage = true;
            }
            else if ("wIPId" == k)
            {
                r.wIPId = v;
                validMessage = true;
            }
            else if ("ptsServerAddr" == k)
            {
                r.ptsServerAddr = v;
                validMessage = true;
            }
            else if ("dwPort" == k)
            {
                // Non-numeric text throws and is caught by DeSerialize; in an unchecked cast,
                // values above int.MaxValue wrap negative, so 4294967295 becomes -1 and the port
                // check then drops the row.
                r.dwPort = (int)(Convert.ToUInt32(v));
                validMessage = true;
            }
            else if ("wConnStatus" == k)
            {
                r.wConnStatus = v;
                validMessage = true;
            }
            else if ("bSSL" == k)
            {
                // Only the exact text 0 means false; any other value, including empty or false,
                // becomes true.
                IpTablePro.bSSL = Convert.ToBoolean(v == "0" ? "false" : "true"); ;
                validMessage = true;
            }
            else if ("sUserName" == k)
            {
                IpTablePro.sUserName = v;
                validMessage = true;
            }
            else if ("sPassword" == k)
            {
                IpTablePro.sPassword = v;
                validMessage = true;
            }
            else if ("rowActionID" == k)
            {
                IptActionList.Add(v);
                validMessage = true;
            }
        }

        /// <summary>
        /// Every field, including the last one in a row, ends with a tab, for example dwPort:80
        /// followed by a tab.
        /// </summary>
        private void AddFieldValue(ref string serialJoin, string f, string v)
        {
            serialJoin += f;
            serialJoin += ":";
            serialJoin += v;
            serialJoin += "\t";
        }

        private void AddNewRow(ref string serialJoin)
        {
            serialJoin += "\r";
        }

        public class CIpTableRow
        {
            public string sDeviceId { get; set; }
            public string wIPId { get; set; }
            public string ptsServerAddr { get; set; }
            public int dwPort { get; set; }
            public string wConnStatus { get; set; }
        }

        /// <summary>
        /// bAutoDiscovery and bMutipleIpTableRows are neither parsed nor serialized by this class.
        /// </summary>
        public class CIpTableProp
        {
            public bool bAutoDiscovery { get; set; }
            public bool bMutipleIpTableRows { get; set; }
            public bool bSSL { get; set; }
            public string sUserName { get; set; }
            public string sPassword { get; set; }
        }
    }
}
