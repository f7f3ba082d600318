using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using CalabashAdv.Model;
using CalabashTools;
using Newtonsoft.Json;

namespace CalabashWpfSocketAdv
{
    /// <summary>
    /// One frame connection to the companion app: a CmdHeader (body length and cmd, both 32-bit
    /// little-endian) followed by a UTF-8 JSON body.
    /// </summary>
    public class IpcClient
    {
        public TcpClient userClient;

        public IpcClient(TcpClient userClient)
        {
            this.userClient = userClient;
        }

        public void Send(int cmd, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            CmdHeader header = new CmdHeader { len = data.Length, cmd = cmd };
            byte[] frame = new byte[8 + data.Length];
            BitConverter.GetBytes(header.len).CopyTo(frame, 0);
            BitConverter.GetBytes(header.cmd).CopyTo(frame, 4);
            data.CopyTo(frame, 8);
            userClient.GetStream().Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Blocks until a whole frame has arrived; throws once the link is closed.
        /// </summary>
        public string Receive(out CmdHeader header)
        {
            byte[] head = readFully(8);
            header.len = BitConverter.ToInt32(head, 0);
            header.cmd = BitConverter.ToInt32(head, 4);
            return Encoding.UTF8.GetString(readFully(header.len));
        }

        private byte[] readFully(int count)
        {
            byte[] buffer = new byte[count];
            NetworkStream stream = userClient.GetStream();
            for (int done = 0; done < count; )
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0)
                    throw new IOException(Encrypt.TEXT("连接已断开"));
                done += read;
            }
            return buffer;
        }
    }

    /// <summary>
    /// TCP link to the companion app: registers as the ad plugin, keeps a heartbeat, and shows the
    /// ads the app pushes. Disconnect, or any broken link, hands back to MainWindow.SetHeartbeatNull
    /// so the window's loop connects again while OBS streams.
    /// </summary>
    public class ClientHeartbeat
    {
        /// <summary>
        /// 心跳间隔（毫秒）
        /// </summary>
        public const int HeartbeatInterval = 3000;

        public IpcClient _ipcClient = null;

        private IPAddress ipAddress;
        private int port;
        private int disconnected = 0;

        //广告ID，作为图片的modelFlag回传给1056消息
        private static int lastAdvId = 0;

        public ClientHeartbeat(IPAddress ipAddress, int port)
        {
            this.ipAddress = ipAddress;
            this.port = port;
        }

        /// <summary>
        /// 连接并注册为广告插件节点
        /// </summary>
        public bool Connect()
        {
            try
            {
                _ipcClient = new IpcClient(new TcpClient());
                _ipcClient.userClient.Connect(ipAddress, port);
                _ipcClient.Send(CmdService.REGISTER, JsonConvert.SerializeObject(new { nodeType = NodeType.Ads_Plugin }));
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e, Log.LogType.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts the heartbeat sender and the frame reader, each on a background thread.
        /// </summary>
        public void StartHeartbeat()
        {
            new Thread(heartbeatThreadCore) { IsBackground = true }.Start();
            new Thread(receiveThreadCore) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the link once, whoever notices first, and lets the window connect again.
        /// </summary>
        public void Disconnect()
        {
            if (Interlocked.Exchange(ref disconnected, 1) == 1)
                return;
            MainWindow.SetHeartbeatNull();
        }

        private void heartbeatThreadCore()
        {
            try
            {
                while (disconnected == 0)
                {
                    _ipcClient.Send(CmdService.HEARTBEAT, "{}");
                    Thread.Sleep(HeartbeatInterval);
                }
            }
            catch (Exception e)
            {
                Log.Write(e, Log.LogType.Message);
            }
            linkBroken();
        }

        private void receiveThreadCore()
        {
            try
            {
                while (disconnected == 0)
                {
                    CmdHeader header;
                    string body = _ipcClient.Receive(out header);
                    if (header.cmd == CmdService.ADVERT)
                    {
                        showAdvert(JsonConvert.DeserializeObject<AdvJsonModel>(body));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e, Log.LogType.Message);
            }
            linkBroken();
        }

        /// <summary>
        /// The threads end here; nothing may escape them.
        /// </summary>
        private void linkBroken()
        {
            try
            {
                Disconnect();
            }
            catch (Exception e)
            {
                Log.Write(e, Log.LogType.Message);
            }
        }

        /// <summary>
        /// Keeps the ad under a new id, which the OBS plugin sends back with each progress message,
        /// and shows its image through shared memory.
        /// </summary>
        private void showAdvert(AdvJsonModel model)
        {
            if (model == null)
                return;
            int id = Interlocked.Increment(ref lastAdvId);
            ImageModel imageModel = new ImageModel(model.ads_path, model.mediaTime * 60);
            imageModel.left = model.mediaPosition.x1;
            imageModel.top = model.mediaPosition.y1;
            imageModel.left2 = model.mediaPosition.x2;
            imageModel.top2 = model.mediaPosition.y2;
            imageModel.modelFlag = id;

            MainWindow window = MainWindow.mainWindow;
            // historyDict is read on the UI thread by the window message hook.
            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                window.historyDict[id] = model;
                GeneralUtils.WriteLog(MainWindow.LogPath, string.Format(Encrypt.TEXT("收到广告[{0}]"), model.mediaTitle), "INFO");
                window.ChangeImage2ShareMemory(imageModel);
            }));
        }
    }
}
