/*
 * Fills a process-wide set of typed command-line items from the arguments. The sensor first adds
 * ConfigItem objects to Config.Instance.Items. parseArguments then matches each -key=value
 * argument to an item by ArgKey, ignoring case, and lets the item convert the text. Afterwards it
 * checks that every required item was set. Values are later read or overwritten by item Name
 * through the indexer. ConfigItem keeps text unchanged, while ConfigItemInteger parses an int
 * within an inclusive range.
 */
using System;
using System.Collections.Generic;

namespace Lordalix.Config
{
    /// <summary>
    /// The sensor's command line: items are added by the sensor, then filled from
    /// arguments of the form -argKey=value.
    /// </summary>
    public class Config
    {
        public static Config Instance { get; } = new Config();

        public List<ConfigItem> Items { get; } = new List<ConfigItem>();

        /// <summary>
        /// Finds an item by its name, ignoring case.
        /// </summary>
        public object this[string name]
        {
            // An unknown name reads as null, while assigning to an unknown name throws.
            get { return Find(name)?.Value; }
            set
            {
                ConfigItem item = Find(name);
                if (item == null)
                {
                    throw new ArgumentException("Unknown config item " + name);
                }
                item.Value = value;
            }
        }

        private ConfigItem Find(string name)
        {
            return Items.Find(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool parseArguments(string[] args, out string error)
        {
            error = "";
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                // An argument without a leading dash or without '=' is skipped without an error,
                // and so is a key that matches no item.
                if (!arg.StartsWith("-") || eq < 0)
                {
                    continue;
                }
                // The key lies between the dash and the first '=', so the value may contain '='
                // itself: "-host=a=b" gives the key "host" and the value "a=b".
                string key = arg.Substring(1, eq - 1);
                ConfigItem item = Items.Find(i => string.Equals(i.ArgKey, key, StringComparison.OrdinalIgnoreCase));
                // The first failed conversion stops parsing and its message is returned; a key
                // given twice keeps its last value.
                if (item != null && !item.Parse(arg.Substring(eq + 1), out error))
                {
                    return false;
                }
            }
            // Required items are checked only after all arguments have been read, so argument
            // order does not matter; a default from a constructor does not count as set.
            foreach (ConfigItem item in Items)
            {
                if (item.Required && !item.IsSet)
                {
                    error = string.Format("Missing argument -{0} ({1})", item.ArgKey, item.Name);
                    return false;
                }
            }
            return true;
        }
    }

    public class ConfigItem
    {
        public string Name { get; }
        public string ArgKey { get; }
        public string Description { get; }
        public bool Required { get; }
        /// <summary>
        /// Whether an empty value (-key=) counts as given; otherwise it is treated as absent.
        /// </summary>
        public bool AllowEmpty { get; }
        public object Value { get; set; }
        /// <summary>
        /// True only after Parse has accepted a value; defaults, and values assigned through Value
        /// or the indexer, leave it false.
        /// </summary>
        public bool IsSet { get; private set; }

        public ConfigItem(string name, string argKey, string description, bool required) : this(name, argKey, description, required, false)
        {
        }

        public ConfigItem(string name, string argKey, string description, bool required, bool allowEmpty)
        {
            Name = name;
            ArgKey = argKey;
            Description = description;
            Required = required;
            AllowEmpty = allowEmpty;
        }

        public ConfigItem(string name, string argKey, string description, string defaultValue) : this(name, argKey, description, false)
        {
            Value = defaultValue;
        }

        internal bool Parse(string text, out string error)
        {
            error = "";
            // Unless AllowEmpty is set, an empty value is accepted but ignored and leaves Value
            // and IsSet unchanged, so "-key=" on a required item still ends in the
            // missing-argument error.
            if (text.Length == 0 && !AllowEmpty)
            {
                return true;
            }
            if (!Convert(text, out object value, out error))
            {
                return false;
            }
            Value = value;
            IsSet = true;
            return true;
        }

        /// <summary>
        /// The base conversion keeps the text as a string and never fails.
        /// </summary>
        protected virtual bool Convert(string text, out object value, out string error)
        {
            value = text;
            error = "";
            return true;
        }
    }

    public class ConfigItemInteger : ConfigItem
    {
        public int Minimum { get; set; } = int.MinValue;
        public int Maximum { get; set; } = int.MaxValue;

        /// <summary>
        /// The default is stored as a boxed int, so readers can unbox Value with (int), as the
        /// NetApp connection does with its Port and Timeout.
        /// </summary>
        public ConfigItemInteger(string name, string argKey, string description, int defaultValue) : base(name, argKey, description, false)
        {
            Value = defaultValue;
        }

        public ConfigItemInteger(string name, string argKey, string description, bool required) : base(name, argKey, description, required)
        {
        }

        protected override bool Convert(string text, out object value, out string error)
        {
            value = null;
            error = "";
            // Text that does not fit an int, such as "99999999999", also fails here and is
            // reported as not an integer.
            if (!int.TryParse(text, out int number))
            {
                error = string.Format("Argument -{0} ({1}) is not an integer: {2}", ArgKey, Name, text);
                return false;
            }
            // Both bounds are inclusive: with Minimum 1 and Maximum 60, "0" fails and "60" is
            // stored as the int 60; the default bounds let every int through.
            if (number < Minimum || number > Maximum)
            {
                error = string.Format("Argument -{0} ({1}) must be between {2} and {3}: {4}", ArgKey, Name, Minimum, Maximum, number);
                return false;
            }
            value = number;
            return true;
        }
    }
}
