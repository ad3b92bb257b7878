/*
 * Parses command-line arguments into plain parameters, boolean switches and typed named attributes
 * written as /name or /name:value. A subclass declares what it accepts by calling RegisterSwitch
 * and RegisterAttribute from its RegisertAttributes override, which the constructor runs before
 * ParseCommandLine so every registration exists before any argument is read. Parsing sorts each
 * argument by its leading slash, converts attribute values through the overridable Convert, then
 * checks the plain-argument count and required attributes, reporting user errors as
 * CommandLineException. The subclass then reads results through GetSwitchValue, GetAttributeValue
 * and GetAllValues, which throw InvalidOperationException for names never registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalraVo.Common
{
    public abstract class CommandLineHandlerBase
    {
        /// <summary>
        /// Describes one registered name: its value type, whether it may repeat or is required, and
        /// the default returned when it is absent. A bool value type marks the entry as a switch.
        /// </summary>
        private class AttributeMetadata
        {
            public AttributeMetadata(Type valueType)
            {
                ValueType = valueType;
            }

            public bool Required { get; set; }
            public bool AllowMultiple { get; set; }
            public Type ValueType { get; set; }
            public object DefaultValue { get; set; }

            public bool IsSwitch
            {
                get { return ValueType == typeof(bool); }
            }
        }

        /// <summary>
        /// Matches a slash, a name of word characters and an optional colon-separated value; for
        /// /out:a.txt the key is out and val is a.txt, while for /v val is empty.
        /// </summary>
        private static Regex attrRegex = new Regex(@"^/(?<key>\w+)(?::(?<val>.+))?$");

        private const string attrPrefix = "/";

        /// <summary>
        /// Optional bounds on the number of plain (non-slash) arguments; null means no bound on
        /// that side.
        /// </summary>
        private int? minPlainParams;
        private int? maxPlainParams;
        private List<string> plainArgs = new List<string>();
        private List<string> switches = new List<string>();
        /// <summary>
        /// Parsed values by name: a single converted value, or a List&lt;object&gt; of values for
        /// AllowMultiple attributes.
        /// </summary>
        private Dictionary<string, object> attributes = new Dictionary<string, object>();
        private Dictionary<string, AttributeMetadata> metadata = new Dictionary<string, AttributeMetadata>();

        /// <summary>
        /// Must register every accepted switch and attribute; an argument naming anything not
        /// registered here is rejected as invalid.
        /// </summary>
        protected abstract void RegisertAttributes();

        public CommandLineHandlerBase(string[] args)
            : this(args, null, null)
        {
        }

        public CommandLineHandlerBase(string[] args, int? minPlainParams)
            : this(args, minPlainParams, null)
        {
        }

        public CommandLineHandlerBase(string[] args, int? minPlainParams, int? maxPlainParams)
        {
            this.minPlainParams = minPlainParams;
            this.maxPlainParams = maxPlainParams;
            // Runs from the base constructor, before the subclass constructor body, so fields the
            // subclass assigns there are not yet set during registration.
            RegisertAttributes();
            ParseCommandLine(args);
        }

        public string[] PlainParams
        {
            get { return plainArgs.ToArray(); }
        }

        protected void RegisterSwitch(string name)
        {
            AddMetadata(name, new AttributeMetadata(typeof(bool)));
        }

        protected void RegisterAttribute<T>(string name, params AttributeOptions[] options)
        {
            // Uses default(T) as the value returned when the attribute is absent.
            RegisterAttribute<T>(name, default(T), options);
        }

        protected void RegisterAttribute<T>(string name, T defaultValue, params AttributeOptions[] options)
        {
            AttributeMetadata attrMetadata = new AttributeMetadata(typeof(T));
            // Options may appear in any order, and repeating one has no further effect.
            foreach (var option in options)
            {
                if (option == AttributeOptions.AllowMultiple)
                {
                    attrMetadata.AllowMultiple = true;
                }
                else if (option == AttributeOptions.Required)
                {
                    attrMetadata.Required = true;
                }
            }
            attrMetadata.DefaultValue = defaultValue;
            AddMetadata(name, attrMetadata);
        }

        protected bool GetSwitchValue(string name)
        {
            AttributeMetadata attrMetadata;
            if (!metadata.TryGetValue(name, out attrMetadata))
            {
                throw new InvalidOperationException("Switch with name '" + name + " is not registered.");
            }
            // True only if the switch appeared on the command line; the registry lookup above only
            // rejects unknown names.
            return switches.Contains(name);
        }

        protected T GetAttributeValue<T>(string name)
        {
            AttributeMetadata attrMetadata = GetMetadata(name);
            object val;
            if (!attributes.TryGetValue(name, out val))
            {
                // An attribute that was not given returns its registered default. Values of
                // AllowMultiple attributes are stored as a List<object>, so read those through
                // GetAllValues.
                return (T)attrMetadata.DefaultValue;
            }
            return (T)val;
        }

        protected T[] GetAllValues<T>(string name)
        {
            AttributeMetadata attrMetadata = GetMetadata(name);
            if (!attrMetadata.AllowMultiple)
            {
                throw new InvalidOperationException("This method is not applicable for attribute '" + name +
                                                    "'. AllowMultiple option must be set for the attribute in order to use this method.");
            }

            object val;
            if (!attributes.TryGetValue(name, out val))
            {
                // An AllowMultiple attribute that never appeared yields an empty array, not its
                // registered default.
                return new T[0];
            }

            List<object> vals = val as List<object>;

            // Each stored value is cast to T, so T must match the type the attribute was
            // registered with.
            return vals.ConvertAll<T>(o => { return (T)o; }).ToArray();
        }

        private AttributeMetadata GetMetadata(string name)
        {
            AttributeMetadata attrMetadata;
            if (!metadata.TryGetValue(name, out attrMetadata))
            {
                throw new InvalidOperationException("Attribute with name '" + name + " is not registered.");
            }
            return attrMetadata;
        }

        /// <summary>
        /// Handles only string, int and int? targets. An unparsable number becomes a
        /// CommandLineException naming the whole argument, while any other target type raises
        /// InvalidOperationException unless an override handles it.
        /// </summary>
        protected virtual object Convert(string value, Type targetType, string arg)
        {
            if (targetType == typeof(string))
            {
                return value;
            }
            if (targetType == typeof(int))
            {
                try
                {
                    return int.Parse(value);
                }
                catch (Exception)
                {
                    throw new CommandLineException("Invalid parameter: " + arg);
                }
                
            }
            // int? uses the same parse, so a supplied value is never null; absence is covered by
            // the registered default instead.
            if (targetType == typeof(int?))
            {
                try
                {
                    return int.Parse(value);
                }
                catch (Exception)
                {
                    throw new CommandLineException("Invalid parameter: " + arg);
                }

            }
            throw new InvalidOperationException("Cannot convert to " + targetType.Name + ". The type is not supported. Please override Convert() method to add suport for cutom types.");
        }

        protected virtual void ParseCommandLine(string[] args)
        {
            foreach (var arg in args)
            {
                // Arguments starting with / are treated as named; everything else is kept in order
                // as a plain parameter.
                if (arg.StartsWith(attrPrefix))
                {
                    ParserAttributeArgument(arg);
                }
                else
                {
                    plainArgs.Add(arg);
                }
            }
            // Count bounds are checked only after every argument has been sorted; with
            // maxPlainParams 2, three plain arguments throw.
            if (maxPlainParams != null)
            {
                if (plainArgs.Count > maxPlainParams)
                    throw new CommandLineException("Invalid number of arguments.");
            }
            if (minPlainParams != null)
            {
                if (plainArgs.Count < minPlainParams)
                    throw new CommandLineException("Invalid number of arguments.");
            }
            // Throws on the first registered required attribute that was not supplied, so only one
            // missing name is reported per run.
            foreach (var entry in metadata.Where(m => m.Value.Required && !attributes.ContainsKey(m.Key)))
            {
                throw new CommandLineException("Missing required attribute: " + attrPrefix + entry.Key);
            }
        }

        private void ParserAttributeArgument(string arg)
        {
            var match = attrRegex.Match(arg);
            // An argument is accepted only if it matches the pattern, names a registered entry,
            // and carries a value exactly when the entry is not a switch; /v:1 for a switch or /n
            // with no value for an attribute falls through to the invalid-parameter error.
            if (match.Success)
            {
                AttributeMetadata metadata;
                var key = match.Groups["key"].Value;
                var val = match.Groups["val"].Value;
                if (this.metadata.TryGetValue(key, out metadata))
                {
                    if (metadata.IsSwitch && val == string.Empty)
                    {
                        AddSwitch(key, arg);
                        return;
                    }
                    if (!metadata.IsSwitch && val != string.Empty)
                    {
                        AddAttribute(key, val, arg, metadata);
                        return;
                    }
                }
            }
            throw new CommandLineException("Invalid parameter: " + arg);
        }

        private void AddSwitch(string name, string arg)
        {
            try
            {
                switches.Add(name);
            }
            catch (ArgumentException)
            {
                throw new CommandLineException("Duplicate swith: " + arg);
            }
        }

        private void AddAttribute(string name, string value, string arg, AttributeMetadata metadata)
        {
            // The value is converted before anything is stored, so a conversion failure leaves
            // earlier values untouched.
            var val = Convert(value, metadata.ValueType, arg);

            if (metadata.AllowMultiple)
            {
                object vals;
                // The first occurrence creates the list, and later ones append to it in
                // command-line order.
                if (!attributes.TryGetValue(name, out vals))
                {
                    vals = new List<object>();
                    attributes.Add(name, vals);
                }

                (vals as List<object>).Add(val);
            }
            else
            {
                // A non-repeatable attribute given twice is rejected, and the message names the
                // offending argument.
                if (attributes.ContainsKey(name))
                {
                    throw new CommandLineException("Duplicate attribute: " + arg);
                }
                attributes.Add(name, val);
            }
        }

        private void AddMetadata(string name, AttributeMetadata attrMetadata)
        {
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, which is rethrown
                // naming the duplicate; switches and attributes share one set of names.
                metadata.Add(name, attrMetadata);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException("An attribute with the same name already registered : " + name, "name");
            }
        }
    }

    /// <summary>
    /// Signals invalid user input, as opposed to the InvalidOperationException raised when the
    /// subclass misuses the registry.
    /// </summary>
    public class CommandLineException : Exception
    {
        public CommandLineException(string message)
            : base(message)
        {
        }
    }
}
