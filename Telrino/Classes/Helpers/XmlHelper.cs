using System;
using System.Xml;
using Telrino.Classes.Logger;

namespace Telrino.Classes.Helpers {
    public class XmlHelper {
        /// <summary>
        /// Parses the string representing a document and removes any invalid DocType nodes
        /// </summary>
        /// <param name="sXml"></param>
        /// <returns></returns>
        public static String RemoveDocTypeTag(string sXml) {
            XmlDocument doc = new XmlDocument();
            // With no resolver, a DOCTYPE in the input does not cause any external DTD or entity
            // to be fetched while loading.
            doc.XmlResolver = null;

            try {
                doc.LoadXml(sXml);

                RemoveDocTypeNode(doc);
            }
            catch (XmlException) {
                // Input that is not well-formed XML is returned unchanged rather than failing.
                return sXml;
            }

            return doc.InnerXml;
        }

        public static void RemoveDocTypeNode(XmlDocument doc) {

            if (doc == null) {
                return;
            }

            XmlNode removeNode = null;
            // Only top-level nodes are scanned, and only the first DocumentType node whose markup
            // contains "!DOCTYPE" is removed.
            for (XmlNode node = doc.FirstChild; node != null; node = node.NextSibling) {
                string outerXml = node.OuterXml;
                if (node.NodeType == XmlNodeType.DocumentType && outerXml.IndexOf("!DOCTYPE") > -1) {
                    removeNode = node;
                    break;
                }
            }

            if (removeNode != null) {
                doc.RemoveChild(removeNode);
                TelrinoLog.WriteEvent("!DOCTYPE removed", LogLevel.Warn);
            }

        }
    }
}
