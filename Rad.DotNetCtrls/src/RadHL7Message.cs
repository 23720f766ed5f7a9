/*
 * Turns the User, Patient, Case and Report objects that COM callers set into one HL7 text, sends
 * it over a single TCP connection and parses the reply into a RadHL7Result. BuildMessage passes
 * every value through Escape and joins fields with Segment; ReadFrame gathers reply bytes up to
 * the 0x1C 0x0D end, and ReadAck reads the MSA segment. Send catches every exception, so callers
 * see a failure only through the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Rad.DotNetCtrls
{
    /// <summary>
    /// COM-creatable HL7 report message. Send builds an HL7 v2.5 ORU^R01 message from User, Patient,
    /// Case, Report and SendingApplication, sends it framed for MLLP (0x0B message 0x1C 0x0D) to
    /// host:port and reads the ACK: MSA-1 AA or CA is success, anything else or a failure to talk
    /// to the receiver gives Success false with the error text in Message.
    /// </summary>
    [Guid("757158B8-4742-450D-AAFA-89A90F5C501B")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRadHL7Message))]
    public class RadHL7Message : IRadHL7Message
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public RadUser User { get; set; }
        public RadPatient Patient { get; set; }
        public RadCase Case { get; set; }
        public RadReport Report { get; set; }
        public string SendingApplication { get; set; }

        public void Send(string host, int port, out RadHL7Result result)
        {
            // Created before the try so that the out parameter is assigned on every path,
            // including a failed connect.
            result = new RadHL7Result();
            try
            {
                string message = BuildMessage();
                _logger.Info("Sending HL7 report message to " + host + ":" + port);
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(host, port);
                    NetworkStream stream = client.GetStream();
                    byte[] frame = Encoding.UTF8.GetBytes("\x0B" + message + "\x1C\r");
                    stream.Write(frame, 0, frame.Length);
                    ReadAck(ReadFrame(stream), result);
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = ex.Message;
            }
            if (!result.Success)
            {
                _logger.Error("HL7 report message failed => " + result.Message);
            }
        }

        /// <summary>
        /// MSH, PID, OBR (the exam), then one OBX per report line, per impression line and per
        /// diagnostic code; segments end with a carriage return.
        /// </summary>
        private string BuildMessage()
        {
            DateTime time = DateTime.Now;
            string now = time.ToString("yyyyMMddHHmmss");
            string status = Escape(Report?.Status);
            StringBuilder message = new StringBuilder();
            // The "|" that Segment adds after MSH is MSH-1 itself, so the first value is MSH-2,
            // the encoding characters, which are left unescaped. MSH-10 reuses the time, to the
            // millisecond, as the control ID, and MSH-11 is D for a development report and P
            // otherwise.
            message.Append(Segment("MSH", "^~\\&", Escape(SendingApplication), Escape(User?.VIXSiteId), "", "", now, "",
                "ORU^R01^ORU_R01", time.ToString("yyyyMMddHHmmssfff"), Report != null && Report.IsDevlopment ? "D" : "P", "2.5"));
            // PID-3 is the DFN, PID-5 is the name with ^ between the family and given parts, and
            // the last value lands in PID-19.
            message.Append(Segment("PID", "1", "", Escape(Patient?.DFN), "", PersonName(Patient?.Name, "^"),
                "", "", "", "", "", "", "", "", "", "", "", "", "", Escape(Patient?.SSN)));
            // Slot i holds OBR-(i+1): OBR-2 and OBR-3 take the exam pointer and the case id,
            // OBR-22 the time, OBR-25 the status and OBR-32 the user as subcomponents. Unset slots
            // stay null, and Segment writes them as empty.
            string[] obr = new string[32];
            obr[0] = "1";
            obr[1] = Escape(Case?.ExamPtr);
            obr[2] = Escape(Case?.Id);
            obr[3] = Escape(Case?.CPT) + "^" + Escape(Case?.Procedure) + "^C4";
            obr[21] = now;
            obr[24] = status;
            obr[31] = Escape(User?.DUZ) + "&" + PersonName(User?.Name, "&");
            message.Append(Segment("OBR", obr));
            // The local function shares this counter, so OBX-1 counts 1, 2, 3 straight across the
            // report, impression and code lines.
            int setId = 0;
            void Obx(string type, string id, string value) =>
                message.Append(Segment("OBX", (++setId).ToString(), type, id, "", Escape(value), "", "", "", "", "", status));
            foreach (string line in Lines(Report?.Report))
            {
                Obx("TX", "&GDT^Report^L", line);
            }
            foreach (string line in Lines(Report?.Impression))
            {
                Obx("TX", "&IMP^Impression^L", line);
            }
            foreach (string code in Report?.DiagnosticCode ?? new string[0])
            {
                Obx("CE", "D&IMP^Diagnostic Code^L", code);
            }
            return message.ToString();
        }

        private static string Segment(string id, params string[] fields)
        {
            // Trailing empty fields are dropped. Fields "1", "" and null join to "1||", which is
            // trimmed to "1", giving "PID|1" plus CR. Escaped values hold no literal |, so only
            // empty fields are ever trimmed.
            return id + "|" + string.Join("|", fields.Select(field => field ?? "")).TrimEnd('|') + "\r";
        }

        /// <summary>
        /// "FAMILY,GIVEN" becomes FAMILY, separator, GIVEN.
        /// </summary>
        private static string PersonName(string name, string separator)
        {
            // Split stops after two parts, so "DOE,JOHN,Q" gives DOE, the separator, then JOHN,Q.
            // A name with no comma writes only the family part.
            string[] parts = (name ?? "").Split(new[] { ',' }, 2);
            return Escape(parts[0]) + (parts.Length > 1 ? separator + Escape(parts[1]) : "");
        }

        private static string[] Lines(string text)
        {
            // "\r\n" is tried first so that a CRLF counts as one break. Empty lines are kept, so a
            // trailing newline adds one empty OBX.
            return text == null ? new string[0] : text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        }

        /// <summary>
        /// HL7 escape sequences for the delimiters that may appear in a value.
        /// </summary>
        private static string Escape(string value)
        {
            // Backslash is replaced first, or the backslashes added by the later replacements
            // would be escaped again; "A|B" becomes A\F\B.
            return (value ?? "").Replace("\\", "\\E\\").Replace("|", "\\F\\").Replace("^", "\\S\\").Replace("&", "\\T\\").Replace("~", "\\R\\");
        }

        /// <summary>
        /// The next framed message, or null when the receiver closed the connection first.
        /// </summary>
        private static string ReadFrame(Stream stream)
        {
            MemoryStream frame = new MemoryStream();
            int b;
            // Reads one byte at a time. No read timeout is set on the client, so this waits until
            // the receiver sends the end bytes or closes the connection.
            while ((b = stream.ReadByte()) >= 0)
            {
                frame.WriteByte((byte)b);
                int length = (int)frame.Length;
                if (b == 0x0D && length >= 2 && frame.GetBuffer()[length - 2] == 0x1C)
                {
                    string text = Encoding.UTF8.GetString(frame.GetBuffer(), 0, length - 2);
                    // Drops the bytes up to and including 0x0B; if there is no 0x0B, IndexOf gives
                    // -1 and the whole text is kept.
                    return text.Substring(text.IndexOf('\x0B') + 1);
                }
            }
            return null;
        }

        private static void ReadAck(string ack, RadHL7Result result)
        {
            if (ack == null)
            {
                result.Message = "The receiver closed the connection without an acknowledgment.";
                return;
            }
            // MSH-1 of the reply, the character right after MSH, decides how MSA is split; '|' is
            // assumed when the reply does not start with MSH.
            char separator = ack.StartsWith("MSH") && ack.Length > 3 ? ack[3] : '|';
            string msa = ack.Split('\r', '\n').FirstOrDefault(segment => segment.StartsWith("MSA"));
            if (msa == null)
            {
                result.Message = "The acknowledgment has no MSA segment: " + ack;
                return;
            }
            string[] fields = msa.Split(separator);
            string code = fields.Length > 1 ? fields[1] : "";
            result.Success = code == "AA" || code == "CA";
            // The MSA-3 text is used when it is present; otherwise the message is empty on
            // success, or "Acknowledgment code AE", for example, on a rejection.
            result.Message = fields.Length > 3 && fields[3] != "" ? fields[3] : (result.Success ? "" : "Acknowledgment code " + code);
        }
    }
}
