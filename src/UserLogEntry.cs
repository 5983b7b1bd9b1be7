/*
 * Holds one log entry's text, attributes and child entries, and writes them depth-first as
 * LogEntry elements. Adopt only appends children, and AppendToLog does the rendering.
 */
using System;
using System.Collections.Generic;



using System.Xml;

namespace Siemens.Automation.S7200Converter
{
    class UserLogEntry
    {
        public enum Style
        {
            Success, Error, Warning, Heading
        }

        private List<UserLogEntry> m_Child = new List<UserLogEntry>();
        private String m_Text = String.Empty;
        private Dictionary<String, String> m_Attribute;

        public XmlDocument AppendToLog(XmlDocument doc)
        {
            XmlElement logEntry = doc.CreateElement("LogEntry");
            logEntry.InnerText = m_Text;
            if (m_Attribute != null)
                foreach (KeyValuePair<String, String> attr in m_Attribute)
                    logEntry.SetAttribute(attr.Key, attr.Value);

            // Every entry, child or not, is appended directly to the document root, so nesting
            // becomes a flat pre-order list. For example, root, A, B under A, then C yield four
            // sibling LogEntry elements in that order. The document must already have a root
            // element.
            doc.DocumentElement.AppendChild(logEntry);
            foreach (UserLogEntry entry in m_Child)
                entry.AppendToLog(doc);

            return doc;
        }

        public UserLogEntry(String text, Dictionary<String, String> attribute)
        {
            m_Text = text;
            m_Attribute = attribute;
        }

        public void Adopt(UserLogEntry child)
        {
            m_Child.Add(child);
        }
    }
}
