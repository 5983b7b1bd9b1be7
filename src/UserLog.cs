/*
 * Builds a migration log as a tree of UserLogEntry nodes and renders it to an XML document. The
 * constructor creates a level-1 heading root and places it on a parent stack. AddEntry attaches
 * entries to the top of that stack, BeginGroup makes the last added entry the new parent, and
 * EndGroup returns to the previous one. Write-only properties collect root attributes that
 * GetXmlLog writes onto the LogFile element.
 */
using System;
using Siemens.Automation.Conversion.UiPlugin;

using System.Xml;

using System.Collections.Generic;


namespace Siemens.Automation.S7200Converter
{
    class UserLog
    {
        List<UserLogEntry> m_LogEntry;

        UserLogEntry m_LastNodeCreated;
        Stack<UserLogEntry> m_CurrentParent;

        Dictionary<String, String> m_Attribute;

        public String culture { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["culture"] = value; } }
        public String dateText { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["dateText"] = value; } }
        public String typeText { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["typeText"] = value; } }
        public String messageText { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["messageText"] = value; } }
        public String logIdText { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["logIdText"] = value; } }
        public String timeText { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["timeText"] = value; } }
        public String dateTime { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["dateTime"] = value; } }
        public String projectName { set { if (m_Attribute == null) m_Attribute = new Dictionary<string, string>(); m_Attribute["projectName"] = value; } }
        public UserLog()
        {
            Dictionary<String, String> attrib = new Dictionary<string, string>();
            attrib.Add("type", UserLogEntry.Style.Heading.ToString());
            attrib.Add("level", "1");
            m_LogEntry = new List<UserLogEntry>();
            m_LastNodeCreated = new UserLogEntry("Migration Log", attrib);
            m_LogEntry.Add(m_LastNodeCreated);

            m_CurrentParent = new Stack<UserLogEntry>();
            m_CurrentParent.Push(m_LastNodeCreated);
        }

        public void AddEntry(UserLogEntry entry)
        {
            // The new entry becomes a child of whichever node is on top of the stack, and is
            // remembered so a following BeginGroup can nest under it.
            m_CurrentParent.Peek().Adopt(entry);
            m_LastNodeCreated = entry;
        }

        public void EndGroup()
        {
            // The root is never popped, so extra EndGroup calls stop at the top level.
            if (m_CurrentParent.Count > 1)
                m_CurrentParent.Pop();
        }

        public void BeginGroup()
        {
            // Skips the push when the last entry is already the current parent, so calling
            // BeginGroup twice without an AddEntry in between nests only once.
            if (m_LastNodeCreated != null && m_CurrentParent.Peek() != m_LastNodeCreated)
                m_CurrentParent.Push(m_LastNodeCreated);
        }

        public XmlDocument GetXmlLog()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, "no"));
            XmlElement logXml = doc.CreateElement("LogFile");

            doc.AppendChild(logXml);
            // Culture is set on every call, replacing any earlier value, and this setter also
            // guarantees that the attribute dictionary exists.
            this.culture = "en-US";
            if (m_Attribute != null)
                foreach (KeyValuePair<String, String> attr in m_Attribute)
                    logXml.SetAttribute(attr.Key, attr.Value);

            // m_LogEntry holds only the root, whose recursion writes the whole tree.
            foreach (UserLogEntry entry in m_LogEntry)
                entry.AppendToLog(doc);

            return doc;
        }
    }
}
