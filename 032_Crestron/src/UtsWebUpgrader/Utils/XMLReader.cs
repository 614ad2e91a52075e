/*
 * Parses an upgrade pack list file into XMLUpdateItem objects, one per pack element, and keeps
 * them in _updateItemsList for callers to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UtsWebUpgrader.Trace;

namespace UtsWebUpgrader.Utils
{
    class XMLReader
    {
        /// <summary>
        /// Null until the first successful LoadFile, so UpdateItemCount throws
        /// NullReferenceException before then. A failed LoadFile leaves the previous list in place.
        /// </summary>
        public List<XMLUpdateItem> _updateItemsList;

        public int UpdateItemCount()
        {
            return _updateItemsList.Count;
        }

        /// <summary>
        /// Returns true only when the file parsed and every pack was converted. Only XmlException
        /// is caught and traced; a missing file or another I/O error propagates to the caller.
        /// </summary>
        public bool LoadFile(string filename)
        {
            bool fRetVal = false;
            XDocument readDoc = null;

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document containing a DTD makes the reader throw XmlException instead of
                // processing it, and the null resolver keeps external resources from being
                // fetched.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                settings.IgnoreWhitespace = true;
                using (XmlReader reader = XmlReader.Create(filename, settings))
                {
                    readDoc = XDocument.Load(reader);
                }
                // Descendants finds pack elements at any depth. Missing attributes or child
                // elements cast to null strings. A pack with no properties element makes the next
                // Element call throw NullReferenceException, which is not caught here. The query
                // runs lazily, when the List constructor below enumerates it.
                var updatableItems = from query in readDoc.Descendants("pack")
                                     select new XMLUpdateItem
                                     {
                                         IDD = (string)query.Attribute("id"),
                                         IDName = (string)query.Attribute("name"),
                                         Target = (string)query.Attribute("target"),
                                         Source = (string)query.Element("properties").Element("source"),
                                         FileName = (string)query.Element("properties").Element("file"),
                                         FileHash = (string)query.Element("properties").Element("hash"),
                                         Description = (string)query.Element("properties").Element("description"),
                                         Version = (string)query.Element("properties").Element("version"),
                                         Size = (string)query.Element("properties").Element("size"),
                                         Timestamp = (string)query.Element("properties").Element("timestamp"),
                                         Restart = (string)query.Element("properties").Element("restart"),
                                         Silent = (string)query.Element("properties").Element("silent")
                                     } ;

                _updateItemsList = new List<XMLUpdateItem>(updatableItems);
            
                fRetVal = true;

            }//try
            catch (XmlException xmlException)
            {
                UpdateTrace.TraceCritical(xmlException.Message);
            }

            return fRetVal;
        }

    }
}
