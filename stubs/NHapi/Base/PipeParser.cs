// Replacement of NHapi's PipeParser (NHapi is not served): HL7 v2 pipe (ER7) encoding of a message
// and parsing of a pipe-encoded message into the message structure class of its version assembly
// (MSH-12 2.5 and MSH-9 ADT^A01 give NHapi.Model.V25.Message.ADT_A01 in NHapi.Model.V25).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NHapi.Base.Model;

namespace NHapi.Base.Parser
{
    public class PipeParser
    {
        private const string DefaultEncodingChars = "^~\\&";

        public string Encode(IMessage source)
        {
            // Only this stub's AbstractMessage is accepted, and any other IMessage fails the cast
            // here, while NHapi's PipeParser encodes any IMessage.
            AbstractMessage message = (AbstractMessage)source;
            Segment msh = message.GetSegment("MSH");
            if (msh == null)
                throw new HL7Exception("The message has no MSH segment");
            string fs = msh.Get(1, 0, 1, 1);
            string enc = msh.Get(2, 0, 1, 1);
            if (string.IsNullOrEmpty(fs))
                throw new HL7Exception("The field separator MSH-1 is missing");
            Separators sep = new Separators(fs[0], string.IsNullOrEmpty(enc) ? DefaultEncodingChars : enc);

            StringBuilder text = new StringBuilder();
            foreach (Segment segment in message.Segments.Where(s => s.Name == "MSH" || !s.IsEmpty))
            {
                text.Append(segment.Name);
                int first = 1;
                if (segment.Name == "MSH")
                {
                    text.Append(sep.Field).Append(sep.EncodingChars);
                    first = 3;
                }
                List<string> fields = segment.Fields.Skip(first - 1).Select(reps => JoinTrimmed(sep.Repetition,
                    reps.Select(components => JoinTrimmed(sep.Component,
                        components.Select(subs => JoinTrimmed(sep.Subcomponent, subs.Select(sep.Escape))))))).ToList();
                foreach (string field in fields.Take(fields.FindLastIndex(f => f != "") + 1))
                    text.Append(sep.Field).Append(field);
                text.Append('\r');
            }
            return text.ToString();
        }

        /// <summary>
        /// Segments are appended to the message in the order they are read, and values are stored
        /// as plain strings with no validation against the message structure or field types.
        /// </summary>
        public IMessage Parse(string text)
        {
            string[] lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0 || !lines[0].StartsWith("MSH") || lines[0].Length < 8)
                throw new HL7Exception("Not an HL7 v2 message: it does not start with an MSH segment");
            char fs = lines[0][3];
            string enc = lines[0].Substring(4).Split(fs)[0];
            Separators sep = new Separators(fs, enc);

            List<Segment> segments = new List<Segment>();
            foreach (string line in lines)
            {
                string[] parts = line.Split(fs);
                Segment segment = new Segment(parts[0]);
                int first = 1, offset = 0;
                if (segment.Name == "MSH")
                {
                    segment.Set(1, 0, 1, 1, fs.ToString());
                    segment.Set(2, 0, 1, 1, enc);
                    first = 3;
                    offset = 1; // the field separator itself is MSH-1, so parts[n - 1] is MSH-n
                }
                for (int n = first; n - offset < parts.Length; n++)
                {
                    string part = parts[n - offset];
                    string[] reps = part == "" ? new string[0] : part.Split(sep.Repetition);
                    for (int r = 0; r < reps.Length; r++)
                    {
                        string[] components = reps[r].Split(sep.Component);
                        for (int c = 0; c < components.Length; c++)
                        {
                            string[] subs = components[c].Split(sep.Subcomponent);
                            for (int s = 0; s < subs.Length; s++)
                                segment.Set(n, r, c + 1, s + 1, sep.Unescape(subs[s]));
                        }
                    }
                }
                segments.Add(segment);
            }

            Segment msh = segments[0];
            string version = msh.Get(12, 0, 1, 1);
            string code = msh.Get(9, 0, 1, 1);
            if (string.IsNullOrEmpty(version) || string.IsNullOrEmpty(code))
                throw new HL7Exception("MSH-9 (message type) and MSH-12 (version) must be valued");
            string structure = msh.Get(9, 0, 3, 1);
            if (string.IsNullOrEmpty(structure))
                structure = string.IsNullOrEmpty(msh.Get(9, 0, 2, 1)) ? code : code + "_" + msh.Get(9, 0, 2, 1);
            string assembly = "NHapi.Model.V" + version.Replace(".", "");
            Type type = Type.GetType(assembly + ".Message." + structure + ", " + assembly);
            // A code whose events share one structure (ACK^A01) names no structure of its own.
            if (type == null && string.IsNullOrEmpty(msh.Get(9, 0, 3, 1)))
                type = Type.GetType(assembly + ".Message." + code + ", " + assembly);
            if (type == null)
                throw new HL7Exception("No message structure " + structure + " for HL7 version " + version);
            AbstractMessage message = (AbstractMessage)Activator.CreateInstance(type);
            foreach (Segment segment in segments)
                message.Add(segment);
            return message;
        }

        private static string JoinTrimmed(char separator, IEnumerable<string> values)
        {
            List<string> list = values.ToList();
            return string.Join(separator.ToString(), list.Take(list.FindLastIndex(v => v != "") + 1));
        }

        private class Separators
        {
            public readonly char Field, Component, Repetition, EscapeChar, Subcomponent;
            public readonly string EncodingChars;

            public Separators(char field, string encodingChars)
            {
                string enc = encodingChars + DefaultEncodingChars.Substring(Math.Min(encodingChars.Length, 4));
                Field = field;
                Component = enc[0];
                Repetition = enc[1];
                EscapeChar = enc[2];
                Subcomponent = enc[3];
                EncodingChars = encodingChars;
            }

            public string Escape(string value)
            {
                StringBuilder text = new StringBuilder();
                foreach (char ch in value)
                {
                    char code = ch == EscapeChar ? 'E' : ch == Field ? 'F' : ch == Component ? 'S' : ch == Repetition ? 'R' : ch == Subcomponent ? 'T' : '\0';
                    if (code == '\0')
                        text.Append(ch);
                    else
                        text.Append(EscapeChar).Append(code).Append(EscapeChar);
                }
                return text.ToString();
            }

            public string Unescape(string value)
            {
                StringBuilder text = new StringBuilder();
                for (int i = 0; i < value.Length; i++)
                {
                    int end = value[i] == EscapeChar && i + 2 < value.Length && value[i + 2] == EscapeChar ? "EFSRT".IndexOf(value[i + 1]) : -1;
                    if (end < 0)
                    {
                        text.Append(value[i]);
                        continue;
                    }
                    text.Append(new[] { EscapeChar, Field, Component, Repetition, Subcomponent }[end]);
                    i += 2;
                }
                return text.ToString();
            }
        }
    }
}
