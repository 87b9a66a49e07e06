#if NETFRAMEWORK
using System;
using System.IO;
using SettingsManager;
using Xunit;

namespace Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();

        public void Dispose() => File.Delete(path);

        [Fact]
        public void ReadFromXmlSetsEveryKnownElementAndIgnoresOthers()
        {
            File.WriteAllText(path, "<settings><ServiceServerIp>127.0.0.1</ServiceServerIp><ServicePort>9000</ServicePort>"
                + "<Unknown>x</Unknown><ScriptsFolder>scripts</ScriptsFolder><TelverixTimeoutSeconds>30</TelverixTimeoutSeconds></settings>");
            var settings = new Settings();
            settings.ReadFromXml(path);
            Assert.Equal("127.0.0.1", settings.ServiceServerIp);
            Assert.Equal(9000, settings.ServicePort);
            Assert.Equal("scripts", settings.ScriptsFolder);
            Assert.Equal(30, settings.TelverixTimeoutSeconds);
        }

        [Fact]
        public void WriteXmlIsReadBackToTheSameValues()
        {
            var written = new Settings
            {
                ServiceServerIp = "127.0.0.1", ServicePort = 1, PostServerIp = "localhost", PostServerPort = 2,
                PostServerUrl = "/post", ProcessPollInterval = 3, TalleraLocalPort = 4, TcpBufferSize = 5,
                ScriptsFolder = "s", TelverixTimeoutSeconds = 6, UsbPorts = "1,2"
            };
            written.WriteXml(path);
            var read = new Settings();
            read.ReadFromXml(path);
            foreach (var property in typeof(Settings).GetProperties())
                Assert.Equal(property.GetValue(written), property.GetValue(read));

            new Settings { ServiceServerIp = "unset folders" }.WriteXml(path);
            read.ReadFromXml(path);
            Assert.Equal("unset folders", read.ServiceServerIp);
        }

        [Fact]
        public void SetValueRejectsTextThatIsNoNumber()
        {
            Assert.Throws<FormatException>(() => new Settings().SetValue("ServicePort", "abc"));
        }

        [Fact]
        public void ChangeXmlValueChangesTheAttributeAfterTheMatchInEachMatchingElement()
        {
            File.WriteAllText(path, "<c><add key=\"a\" value=\"1\"/><add key=\"b\" value=\"2\"/><add value=\"3\" key=\"a\"/><add value=\"4\" key=\"c\"/></c>");
            Settings.ChangeXmlValue(path, "/c/add", "key", "a", "value", "9");
            var text = File.ReadAllText(path);
            Assert.Contains("key=\"a\" value=\"9\"", text);
            Assert.Contains("key=\"b\" value=\"2\"", text);
            Assert.Contains("value=\"3\" key=\"a\"", text);
            Assert.Contains("value=\"4\" key=\"c\"", text);
        }

        [Fact]
        public void ChangeXmlValueLeavesTheValuesWhenThePathMatchesNothing()
        {
            File.WriteAllText(path, "<c><add key=\"a\" value=\"1\"/></c>");
            Settings.ChangeXmlValue(path, "/c/none", "key", "a", "value", "9");
            Assert.Contains("value=\"1\"", File.ReadAllText(path));
        }
    }
}
#endif
