/*
 * Builds the XML a sensor prints to standard output. A Prtg holds the result channels and a
 * message text, and ToString renders a prtg root with one result element per channel followed by
 * the text element. When Error is set, the root holds an error flag and the text instead of the
 * channels. A Result keeps an integer or a floating value, whichever was set last, and writes only
 * the optional elements whose properties are set. PrtgMeta and MetaItem render the discovery list
 * under the same root, with one item per object and one child per property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Lordalix.Xml
{
    public enum UnitType { BytesBandwidth, BytesDisk, Percent, TimeResponse, TimeSeconds, TimeMilliseconds, Custom, Count }

    /// <summary>
    /// ToXml writes Auto as "Auto" and Emit1 as "1"; every other member, All and all alike, is
    /// written as "All".
    /// </summary>
    public enum DecimalModeType { Auto, All, all, Decimals, Emit1 }

    public enum ModeType { Absolute, Difference }

    public enum SizeType { GigaBytes }

    /// <summary>
    /// The document a PRTG EXE/XML sensor prints: its channels and text, or an error.
    /// </summary>
    public class Prtg
    {
        public string Text { get; set; }
        public bool Error { get; set; }
        public List<Result> Results { get; } = new List<Result>();

        public Prtg(string text) : this(text, false)
        {
        }

        public Prtg(string text, bool error)
        {
            Text = text;
            Error = error;
        }

        /// <summary>
        /// A null writer falls back to the console.
        /// </summary>
        public void Print(TextWriter writer)
        {
            (writer ?? Console.Out).WriteLine(ToString());
        }

        public override string ToString()
        {
            XElement prtg = new XElement("prtg");
            // With Error set, the channels are left out even when Results has entries; the text
            // element is always written last, and it is empty when Text is null.
            if (Error)
            {
                prtg.Add(new XElement("error", 1));
            }
            else
            {
                foreach (Result result in Results)
                {
                    prtg.Add(result.ToXml());
                }
            }
            prtg.Add(new XElement("text", Text ?? ""));
            return prtg.ToString();
        }
    }

    /// <summary>
    /// One channel of a PRTG document.
    /// </summary>
    public class Result
    {
        private long intValue;
        private double floatValue;
        /// <summary>
        /// Only one of the two values is written: isFloat records which setter ran last, so setting
        /// IntValue to 5 after FloatValue 2.5 writes 5 without the float flag.
        /// </summary>
        private bool isFloat;

        public string Channel { get; set; }
        public UnitType? Unit { get; set; }
        public DecimalModeType? DecimalMode { get; set; }
        public string ValueLookup { get; set; }
        public ModeType? Mode { get; set; }
        public SizeType? VolumeSize { get; set; }
        public bool LimitMode { get; set; }
        public double? LimitMinWarning { get; set; }
        public double? LimitMinError { get; set; }
        public bool Warning { get; set; }

        public long IntValue
        {
            get { return intValue; }
            set { intValue = value; isFloat = false; }
        }

        public double FloatValue
        {
            get { return floatValue; }
            set { floatValue = value; isFloat = true; }
        }

        public Result(string channel, long value)
        {
            Channel = channel;
            IntValue = value;
        }

        public Result(string channel, ulong value) : this(channel, (long)value)
        {
        }

        public Result(string channel, double value)
        {
            Channel = channel;
            FloatValue = value;
        }

        /// <summary>
        /// An integer channel becomes its invariant decimal text, so 3 is written as "3".
        /// </summary>
        public Result(int channel, long value) : this(channel.ToString(CultureInfo.InvariantCulture), value)
        {
        }

        internal XElement ToXml()
        {
            // The invariant culture keeps a dot as the decimal separator, so 2.5 is written as
            // "2.5" and not "2,5" under cultures that use a comma.
            XElement result = new XElement("result",
                new XElement("channel", Channel),
                new XElement("value", isFloat ? floatValue.ToString(CultureInfo.InvariantCulture) : intValue.ToString(CultureInfo.InvariantCulture)));
            if (isFloat)
            {
                result.Add(new XElement("float", 1));
            }
            if (Unit != null)
            {
                // The enum's member name is written as the element text, for example BytesDisk as
                // "BytesDisk".
                result.Add(new XElement("unit", Unit));
            }
            if (VolumeSize != null)
            {
                // GigaBytes is the only member, so any set VolumeSize writes "GigaByte".
                result.Add(new XElement("volumeSize", "GigaByte"));
            }
            if (Mode != null)
            {
                result.Add(new XElement("mode", Mode));
            }
            if (DecimalMode != null)
            {
                result.Add(new XElement("decimalMode", DecimalMode == DecimalModeType.Auto ? "Auto" : DecimalMode == DecimalModeType.Emit1 ? "1" : "All"));
            }
            if (!string.IsNullOrEmpty(ValueLookup))
            {
                result.Add(new XElement("valueLookup", ValueLookup));
            }
            if (Warning)
            {
                result.Add(new XElement("warning", 1));
            }
            // The minimum limits are written only while LimitMode is on; when it is off, any
            // limits that are set are dropped.
            if (LimitMode)
            {
                result.Add(new XElement("limitMode", 1));
                if (LimitMinWarning != null)
                {
                    result.Add(new XElement("limitMinWarning", ((double)LimitMinWarning).ToString(CultureInfo.InvariantCulture)));
                }
                if (LimitMinError != null)
                {
                    result.Add(new XElement("limitMinError", ((double)LimitMinError).ToString(CultureInfo.InvariantCulture)));
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The list a sensor prints for PRTG's meta scan: one item per object, each with its
    /// properties (name, id, ...).
    /// </summary>
    public class PrtgMeta
    {
        public List<MetaItem> Items { get; } = new List<MetaItem>();

        public void Print(TextWriter writer)
        {
            (writer ?? Console.Out).WriteLine(ToString());
        }

        public override string ToString()
        {
            XElement prtg = new XElement("prtg");
            foreach (MetaItem item in Items)
            {
                XElement element = new XElement("item");
                foreach (KeyValuePair<string, string> property in item.Properties)
                {
                    // Keys are lowercased to form element names, so "Name" becomes name; two keys
                    // that differ only in case give two elements with the same name, and a key
                    // that is not a valid XML name throws when its XName is created.
                    element.Add(new XElement(property.Key.ToLowerInvariant(), property.Value));
                }
                prtg.Add(element);
            }
            return prtg.ToString();
        }
    }

    public class MetaItem
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
