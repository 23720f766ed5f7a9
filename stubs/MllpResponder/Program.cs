// Stand-in of an HL7 receiving application (for 023's sensor and 022's HL7 report message):
// listens on 127.0.0.1:PORT (0: a free port), reads MLLP frames (0x0B message 0x1C 0x0D) on each
// connection and answers each with an ACK: MSA-1 AA and MSA-2 the message's control id (MSH-10),
// or AE for a message that does not start with an MSH segment. Prints "listening on
// 127.0.0.1:PORT", then each message received (one segment a line) and the ACK it sent.
// Usage: mono MllpResponder.exe PORT
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MllpResponder
{
    internal static class Program
    {
        private static readonly object Gate = new object();
        private static int ackCount;

        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: MllpResponder.exe PORT   (0: a free port)");
                return 2;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    string message;
                    while ((message = ReadFrame(stream)) != null)
                    {
                        string ack = Ack(message);
                        Log("received:\n" + message.TrimEnd('\r', '\n').Replace("\r", "\n") + "\nsent:\n" + ack.TrimEnd('\r').Replace("\r", "\n"));
                        byte[] frame = Encoding.UTF8.GetBytes("\x0B" + ack + "\x1C\r");
                        stream.Write(frame, 0, frame.Length);
                    }
                }
            }
            catch (IOException e)
            {
                Log("connection error: " + e.Message);
            }
        }

        /// <summary>The next framed message, or null when the peer closed the connection.</summary>
        private static string ReadFrame(Stream stream)
        {
            int b;
            while ((b = stream.ReadByte()) != 0x0B)
            {
                if (b < 0)
                    return null;
            }
            MemoryStream body = new MemoryStream();
            int previous = -1;
            while (!((b = stream.ReadByte()) == 0x0D && previous == 0x1C))
            {
                if (b < 0)
                    return null;
                if (previous >= 0)
                    body.WriteByte((byte)previous);
                previous = b;
            }
            return Encoding.UTF8.GetString(body.ToArray());
        }

        private static string Ack(string message)
        {
            string msh = message.Split('\r', '\n')[0];
            bool readable = msh.StartsWith("MSH") && msh.Length >= 8 && msh[4] != msh[3];
            char fs = readable ? msh[3] : '|';
            string[] fields = readable ? msh.Split(fs) : new string[0];
            Func<int, string> field = n => n - 1 < fields.Length ? fields[n - 1] : ""; // fields[n - 1] is MSH-n
            string encodingChars = readable ? field(2) : "^~\\&";
            string[] type = field(9).Split(encodingChars[0]);
            string f = fs.ToString();
            return "MSH" + f + encodingChars + f + field(5) + f + field(6) + f + field(3) + f + field(4) + f
                + DateTime.Now.ToString("yyyyMMddHHmmss") + f + f + "ACK" + (type.Length > 1 ? encodingChars[0] + type[1] : "") + f
                + "ACK" + Interlocked.Increment(ref ackCount) + f + (field(11) == "" ? "P" : field(11)) + f
                + (field(12) == "" ? "2.5" : field(12)) + "\r"
                + "MSA" + f + (readable ? "AA" : "AE") + f + field(10) + (readable ? "" : f + "no MSH segment") + "\r";
        }

        private static void Log(string text)
        {
            lock (Gate)
            {
                Console.WriteLine(text);
                Console.Out.Flush();
            }
        }
    }
}
