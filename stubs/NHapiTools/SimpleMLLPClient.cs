// Replacement of NHapiTools' SimpleMLLPClient (NHapiTools is not served): sends a message
// pipe-encoded in an MLLP frame (0x0B message 0x1C 0x0D) over one TCP connection and parses the
// framed reply into a message; a timeout (milliseconds) limits each send and receive. Dispose
// closes the connection.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using NHapi.Base;
using NHapi.Base.Model;
using NHapi.Base.Parser;

namespace NHapiTools.Base.Net
{
    public class SimpleMLLPClient : IDisposable
    {
        private const byte StartBlock = 0x0B, EndBlock = 0x1C, CarriageReturn = 0x0D;

        private readonly PipeParser parser = new PipeParser();
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Encoding encoding;

        public SimpleMLLPClient(string host, int port, Encoding encodingForStream, int? timeout)
        {
            client = new TcpClient(host, port);
            client.ReceiveTimeout = client.SendTimeout = timeout ?? 0;
            stream = client.GetStream();
            encoding = encodingForStream;
        }

        public IMessage SendHL7Message(IMessage message)
        {
            MemoryStream frame = new MemoryStream();
            frame.WriteByte(StartBlock);
            byte[] body = encoding.GetBytes(parser.Encode(message));
            frame.Write(body, 0, body.Length);
            frame.WriteByte(EndBlock);
            frame.WriteByte(CarriageReturn);
            stream.Write(frame.ToArray(), 0, (int)frame.Length);

            MemoryStream reply = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != StartBlock)
            {
                if (b < 0)
                    throw new HL7Exception("The connection closed without a reply");
            }
            int previous = -1;
            while (!((b = stream.ReadByte()) == CarriageReturn && previous == EndBlock))
            {
                if (b < 0)
                    throw new HL7Exception("The connection closed before the end of the reply");
                if (previous >= 0)
                    reply.WriteByte((byte)previous);
                previous = b;
            }
            return parser.Parse(encoding.GetString(reply.ToArray()));
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
