/*
 * Checks the XML form of a UserLog: a Heading entry comes first, then entries in the order they
 * were added whatever their group depth. The culture attribute is expected to stay en-US even
 * though the culture field is set to de-DE before the XML is built.
 */
using System.Linq;
using System.Xml;
using Siemens.Automation.S7200Converter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class UserLogTests
    {
        [Fact]
        public void GroupedEntriesFollowTheirParentsUnderTheHeading()
        {
            UserLog log = new UserLog();
            log.AddEntry(new UserLogEntry("Blocks", null));
            log.BeginGroup();
            log.BeginGroup();
            log.AddEntry(new UserLogEntry("OB1", null));
            log.EndGroup();
            log.EndGroup();
            log.AddEntry(new UserLogEntry("Symbols", null));
            log.culture = "de-DE";

            XmlElement logFile = log.GetXmlLog().DocumentElement;

            Assert.Equal("LogFile", logFile.Name);
            Assert.Equal("en-US", logFile.GetAttribute("culture"));
            Assert.Equal(new[] { "Migration Log", "Blocks", "OB1", "Symbols" },
                logFile.ChildNodes.Cast<XmlElement>().Select(e => e.InnerText));
            Assert.Equal("Heading", ((XmlElement)logFile.FirstChild).GetAttribute("type"));
        }
    }
}
