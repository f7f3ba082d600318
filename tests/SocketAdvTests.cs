/*
 * Covers the socket client that registers with a local companion process and then sends
 * heartbeats, plus the reading of its host setting from the ad plugin's settings file. The test
 * plays the companion with a TcpListener and decodes each frame by hand.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CalabashWpfSocketAdv;
using Newtonsoft.Json.Linq;
using Xunit;

public class SocketAdvTests
{
    /// <summary>
    /// A frame is a little-endian Int32 body length, an Int32 command, then that many UTF-8 bytes.
    /// The length counts the body only.
    /// </summary>
    static void ReadFrame(BinaryReader reader, out int cmd, out string body)
    {
        int len = reader.ReadInt32();
        cmd = reader.ReadInt32();
        body = Encoding.UTF8.GetString(reader.ReadBytes(len));
    }

    [Fact]
    public void ConnectFailsWithNothingListening()
    {
        // With no listener on the port, Connect returns false rather than throwing.
        Assert.False(new ClientHeartbeat(IPAddress.Loopback, LoopbackServer.FreePort()).Connect());
    }

    [Fact]
    public void ClientRegistersThenSendsHeartbeats()
    {
        TcpListener companion = new TcpListener(IPAddress.Loopback, 0);
        companion.Start();
        ClientHeartbeat client = new ClientHeartbeat(IPAddress.Loopback, ((IPEndPoint)companion.LocalEndpoint).Port);
        // Connect can succeed before AcceptTcpClient runs because the OS queues the connection.
        Assert.True(client.Connect());
        using (TcpClient accepted = companion.AcceptTcpClient())
        {
            // Twice the heartbeat interval means a missed heartbeat fails the read instead of
            // hanging the test.
            accepted.ReceiveTimeout = ClientHeartbeat.HeartbeatInterval * 2;
            BinaryReader reader = new BinaryReader(accepted.GetStream());
            int cmd;
            string body;
            // The first frame is the registration, whose JSON body carries the plugin's node type.
            ReadFrame(reader, out cmd, out body);
            Assert.Equal(CmdService.REGISTER, cmd);
            Assert.Equal((int)NodeType.Ads_Plugin, (int)JObject.Parse(body)["nodeType"]);

            // Heartbeats start only after this call, and each one carries "{}" as its body.
            client.StartHeartbeat();
            for (int i = 0; i < 2; i++)
            {
                ReadFrame(reader, out cmd, out body);
                Assert.Equal(CmdService.HEARTBEAT, cmd);
                Assert.Equal("{}", body);
            }
        }
        companion.Stop();
    }

    [Fact]
    public void HostIsReadFromTheAdPluginSettingsOrDefaults()
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Calabash", "CalabashAdv", "setting.ini");
        // Any existing settings file is kept and restored in the finally block.
        string saved = File.Exists(path) ? File.ReadAllText(path) : null;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The same key under [login] is ignored. Only request_list_host in [host] sets the
            // host.
            File.WriteAllText(path, "[login]\nrequest_list_host=http://wrong.example\n[host]\naccess_host=http://p.example\nrequest_list_host=http://ads.example\n");
            Settings settings = new Settings();
            settings.ReadSettings();
            Assert.Equal("http://ads.example", settings.host);

            // Without request_list_host the host falls back to the default, even when other keys
            // in [host] are set.
            File.WriteAllText(path, "[host]\naccess_host=http://p.example\n");
            settings.ReadSettings();
            Assert.Equal(CalabashAdv.Setting.DefaultRequestListHost, settings.host);
        }
        finally
        {
            if (saved == null)
                File.Delete(path);
            else
                File.WriteAllText(path, saved);
        }
    }
}
