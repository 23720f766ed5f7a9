// Replacement of fo-dicom (not served by NuGet): one association over TCP, the upper layer protocol of PS3.8:
// A-ASSOCIATE-RQ/AC/RJ, P-DATA-TF with fragmented PDVs, A-RELEASE-RQ/RP and A-ABORT (PS3.8 sections 9.3.2-9.3.8).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Dicom.Network
{
    /// <summary>
    /// This stub's DicomAssociation opens the TCP connection itself and runs the whole upper layer
    /// exchange. In fo-dicom, DicomAssociation only holds an association's parameters, such as AE
    /// titles and presentation contexts, and the network work is done elsewhere.
    /// </summary>
    internal sealed class DicomAssociation : IDisposable
    {
        private const byte AssociateRQ = 0x01, AssociateAC = 0x02, AssociateRJ = 0x03, PDataTF = 0x04, ReleaseRQ = 0x05, ReleaseRP = 0x06, AbortPdu = 0x07;

        /// <summary>The largest P-DATA-TF variable field this side takes.</summary>
        private const uint MaxReceivePdu = 65536;

        /// <summary>Identifies this implementation (a UUID-derived UID, PS3.5 annex B.2).</summary>
        private const string ImplementationClassUID = "2.25.26571419942563360730438456434927418399";

        private readonly Queue<Pdv> _pdvs = new Queue<Pdv>();
        private TcpClient _tcp;
        private NetworkStream _stream;
        private uint _peerMaxPdu;
        private volatile bool _aborted;

        internal bool IsOpen { get; private set; }

        /// <summary>True once this side aborted the association.</summary>
        internal bool IsAborted
        {
            get { return _aborted; }
        }

        private struct Pdv
        {
            internal byte ContextID;
            internal bool IsCommand;
            internal bool IsLast;
            internal byte[] Data;
        }

        internal void Connect(string host, int port, int millisecondsTimeout)
        {
            _tcp = new TcpClient { NoDelay = true };
            try
            {
                if (!_tcp.ConnectAsync(host, port).Wait(millisecondsTimeout))
                    throw new TimeoutException("No connection to " + host + ":" + port + " within " + millisecondsTimeout + " ms");
            }
            catch (AggregateException e)
            {
                throw new DicomNetworkException("Connection to " + host + ":" + port + " failed: " + e.InnerException.Message, e.InnerException);
            }
            _stream = _tcp.GetStream();
            _stream.ReadTimeout = millisecondsTimeout;
            _stream.WriteTimeout = millisecondsTimeout;
        }

        /// <summary>Proposes the contexts (their IDs must be set) and fills in each one's result from the A-ASSOCIATE-AC.</summary>
        internal void Request(string callingAE, string calledAE, IList<DicomPresentationContext> contexts, int[] asyncOps)
        {
            MemoryStream body = new MemoryStream();
            body.Write(new byte[] { 0x00, 0x01, 0x00, 0x00 }, 0, 4);
            body.Write(AETitle(calledAE), 0, 16);
            body.Write(AETitle(callingAE), 0, 16);
            body.Write(new byte[32], 0, 32);
            WriteItem(body, 0x10, Ascii(DicomUID.DICOMApplicationContext.UID));
            foreach (DicomPresentationContext pc in contexts)
            {
                MemoryStream pcItem = new MemoryStream();
                pcItem.Write(new byte[] { pc.ID, 0, 0, 0 }, 0, 4);
                WriteItem(pcItem, 0x30, Ascii(pc.AbstractSyntax.UID));
                foreach (DicomTransferSyntax ts in pc.TransferSyntaxes)
                    WriteItem(pcItem, 0x40, Ascii(ts.UID.UID));
                WriteItem(body, 0x20, pcItem.ToArray());
            }
            MemoryStream userInfo = new MemoryStream();
            WriteItem(userInfo, 0x51, BigEndian(MaxReceivePdu, 4));
            WriteItem(userInfo, 0x52, Ascii(ImplementationClassUID));
            if (asyncOps != null)
                WriteItem(userInfo, 0x53, BigEndian((uint)asyncOps[0], 2).Concat(BigEndian((uint)asyncOps[1], 2)).ToArray());
            WriteItem(body, 0x50, userInfo.ToArray());
            WritePdu(AssociateRQ, body.ToArray());

            byte[] reply;
            switch (ReadPdu(out reply))
            {
                case AssociateAC:
                    ReadAccept(reply, contexts);
                    IsOpen = true;
                    return;
                case AssociateRJ:
                    throw new DicomNetworkException("Association rejected (" + (reply[1] == 1 ? "permanent" : "transient") + ", " + RejectReason(reply[2], reply[3]) + ")");
                case AbortPdu:
                    throw Aborted(reply);
                default:
                    throw new DicomNetworkException("Unexpected reply to A-ASSOCIATE-RQ");
            }
        }

        private void ReadAccept(byte[] body, IList<DicomPresentationContext> contexts)
        {
            foreach (KeyValuePair<byte, byte[]> item in Items(body, 68))
            {
                if (item.Key == 0x21)
                {
                    DicomPresentationContext pc = contexts.FirstOrDefault(c => c.ID == item.Value[0]);
                    if (pc == null) continue;
                    pc.Result = (DicomPresentationContextResult)item.Value[2];
                    string ts = Items(item.Value, 4).Where(s => s.Key == 0x40).Select(s => Encoding.ASCII.GetString(s.Value).TrimEnd('\0', ' ')).FirstOrDefault();
                    pc.AcceptedTransferSyntax = pc.Result == DicomPresentationContextResult.Accept && ts != null ? DicomTransferSyntax.Parse(ts) : null;
                }
                else if (item.Key == 0x50)
                {
                    foreach (KeyValuePair<byte, byte[]> sub in Items(item.Value, 0).Where(s => s.Key == 0x51))
                        _peerMaxPdu = (uint)((sub.Value[0] << 24) | (sub.Value[1] << 16) | (sub.Value[2] << 8) | sub.Value[3]);
                }
            }
        }

        /// <summary>Source and reason of an A-ASSOCIATE-RJ (PS3.8 table 9-21).</summary>
        private static string RejectReason(byte source, byte reason)
        {
            if (source == 1)
            {
                switch (reason)
                {
                    case 2: return "service user: application context name not supported";
                    case 3: return "service user: calling AE title not recognized";
                    case 7: return "service user: called AE title not recognized";
                    default: return "service user: no reason given";
                }
            }
            if (source == 2)
                return reason == 2 ? "service provider: protocol version not supported" : "service provider: no reason given";
            return reason == 1 ? "service provider: temporary congestion" : "service provider: local limit exceeded";
        }

        private static DicomNetworkException Aborted(byte[] body)
        {
            return new DicomNetworkException("Association aborted by " + (body[2] == 0 ? "the peer" : "the peer's service provider") + " (reason " + body[3] + ")");
        }

        /// <summary>Sends a command set and an optional data set as P-DATA-TF PDUs within the peer's maximum length.</summary>
        internal void Send(byte pcid, byte[] command, byte[] dataset)
        {
            SendPdvs(pcid, command, true);
            if (dataset != null)
                SendPdvs(pcid, dataset, false);
        }

        private void SendPdvs(byte pcid, byte[] bytes, bool isCommand)
        {
            int fragment = _peerMaxPdu == 0 ? Math.Max(bytes.Length, 1) : (int)_peerMaxPdu - 6;
            int offset = 0;
            do
            {
                int length = Math.Min(fragment, bytes.Length - offset);
                bool last = offset + length == bytes.Length;
                byte[] body = new byte[6 + length];
                BigEndian((uint)length + 2, 4).CopyTo(body, 0);
                body[4] = pcid;
                body[5] = (byte)((isCommand ? 1 : 0) | (last ? 2 : 0));
                Array.Copy(bytes, offset, body, 6, length);
                WritePdu(PDataTF, body);
                offset += length;
            } while (offset < bytes.Length);
        }

        /// <summary>Receives the next message: its command set, and the data set bytes when the command announces one.</summary>
        internal DicomDataset Receive(out byte pcid, out byte[] dataset)
        {
            MemoryStream command = new MemoryStream(), data = new MemoryStream();
            DicomDataset commandSet = null;
            dataset = null;
            while (true)
            {
                if (_pdvs.Count == 0)
                    ReadPData();
                Pdv pdv = _pdvs.Dequeue();
                pcid = pdv.ContextID;
                (pdv.IsCommand ? command : data).Write(pdv.Data, 0, pdv.Data.Length);
                if (!pdv.IsLast)
                    continue;
                if (pdv.IsCommand)
                {
                    commandSet = IO.DicomDatasetCodec.Decode(command.ToArray(), false);
                    if (commandSet.Get<ushort>(DicomTag.CommandDataSetType, 0) == 0x0101)
                        return commandSet;
                }
                else
                {
                    dataset = data.ToArray();
                }
                if (commandSet != null && dataset != null)
                    return commandSet;
            }
        }

        private void ReadPData()
        {
            byte[] body;
            byte type = ReadPdu(out body);
            if (type == AbortPdu)
                throw Aborted(body);
            if (type != PDataTF)
                throw new DicomNetworkException("Unexpected PDU type " + type + " while waiting for a response");
            for (int pos = 0; pos + 6 <= body.Length;)
            {
                int length = (int)ReadBigEndian(body, pos, 4);
                _pdvs.Enqueue(new Pdv { ContextID = body[pos + 4], IsCommand = (body[pos + 5] & 1) != 0, IsLast = (body[pos + 5] & 2) != 0, Data = Copy(body, pos + 6, length - 2) });
                pos += 4 + length;
            }
        }

        /// <summary>A-RELEASE-RQ, then waits for the A-RELEASE-RP.</summary>
        internal void Release()
        {
            WritePdu(ReleaseRQ, new byte[4]);
            byte[] body;
            byte type;
            while ((type = ReadPdu(out body)) != ReleaseRP)
            {
                if (type == AbortPdu)
                    throw Aborted(body);
            }
            IsOpen = false;
            Dispose();
        }

        /// <summary>A-ABORT from the service user; a blocked receive then fails.</summary>
        internal void Abort()
        {
            _aborted = true;
            try
            {
                if (IsOpen)
                    WritePdu(AbortPdu, new byte[4]);
            }
            catch (DicomNetworkException)
            {
            }
            IsOpen = false;
            Dispose();
        }

        public void Dispose()
        {
            _tcp?.Close();
        }

        private void WritePdu(byte type, byte[] body)
        {
            byte[] pdu = new byte[6 + body.Length];
            pdu[0] = type;
            BigEndian((uint)body.Length, 4).CopyTo(pdu, 2);
            body.CopyTo(pdu, 6);
            Io(() => { _stream.Write(pdu, 0, pdu.Length); return 0; });
        }

        private byte ReadPdu(out byte[] body)
        {
            byte[] header = ReadExactly(6);
            body = ReadExactly((int)ReadBigEndian(header, 2, 4));
            return header[0];
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = Io(() => _stream.Read(buffer, read, count - read));
                if (n == 0)
                    throw new DicomNetworkException(_aborted ? "Association aborted" : "Connection closed by the peer");
                read += n;
            }
            return buffer;
        }

        /// <summary>Runs a socket operation, turning its failures into timeout or network exceptions.</summary>
        private T Io<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                if (_aborted)
                    throw new DicomNetworkException("Association aborted", e);
                SocketException socket = e.InnerException as SocketException;
                if (socket != null && (socket.SocketErrorCode == SocketError.TimedOut || socket.SocketErrorCode == SocketError.WouldBlock))
                    throw new TimeoutException("No answer from the peer within " + _stream.ReadTimeout + " ms");
                throw new DicomNetworkException(e.Message, e);
            }
        }

        /// <summary>The items (type, content) of a PDU's variable field from the offset on (PS3.8 section 9.3).</summary>
        private static IEnumerable<KeyValuePair<byte, byte[]>> Items(byte[] data, int offset)
        {
            for (int pos = offset; pos + 4 <= data.Length;)
            {
                int length = (int)ReadBigEndian(data, pos + 2, 2);
                yield return new KeyValuePair<byte, byte[]>(data[pos], Copy(data, pos + 4, length));
                pos += 4 + length;
            }
        }

        /// <summary>Up to count bytes from the offset on, fewer where the data ends first.</summary>
        private static byte[] Copy(byte[] data, int offset, int count)
        {
            byte[] copy = new byte[Math.Max(0, Math.Min(count, data.Length - offset))];
            Array.Copy(data, offset, copy, 0, copy.Length);
            return copy;
        }

        private static void WriteItem(MemoryStream stream, byte type, byte[] content)
        {
            stream.WriteByte(type);
            stream.WriteByte(0);
            stream.Write(BigEndian((uint)content.Length, 2), 0, 2);
            stream.Write(content, 0, content.Length);
        }

        private static byte[] AETitle(string title)
        {
            return Ascii((title ?? string.Empty).PadRight(16).Substring(0, 16));
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static byte[] BigEndian(uint value, int size)
        {
            byte[] bytes = new byte[size];
            for (int i = 0; i < size; i++)
                bytes[i] = (byte)(value >> (8 * (size - 1 - i)));
            return bytes;
        }

        private static uint ReadBigEndian(byte[] data, int offset, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }
    }
}
