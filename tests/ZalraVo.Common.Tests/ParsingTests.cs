/*
 * Exercises the command-line parser, comma-separated wildcard matching and XML object
 * serialization. The command-line handler parses while it is being constructed, because its
 * registration hook runs from the base constructor, so every parse error surfaces as an exception
 * from new Handler. Parse sets the thread-static extra delegate just before construction and
 * clears it afterwards, which lets one test add registrations to the fixed ones. The serializer
 * tests push one shared Settings sample through a string and through a temporary file and compare
 * its three fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZalraVo.Common.Xml;
using Xunit;

namespace ZalraVo.Common.Tests
{
    public class CommandLineTests
    {
        // RegisertAttributes runs inside the base constructor, so extra registrations come through here.
        [ThreadStatic] static Action<Handler> extra;

        class Handler : CommandLineHandlerBase
        {
            public Handler(string[] args, int? min = null, int? max = null) : base(args, min, max) { }

            /// <summary>
            /// The fixed names are registered before extra runs, so a test registration that reuses
            /// one of them, such as "v", meets the existing switch.
            /// </summary>
            protected override void RegisertAttributes()
            {
                RegisterSwitch("v");
                RegisterAttribute<string>("out");
                RegisterAttribute<int>("port", 80);
                RegisterAttribute<int?>("n");
                RegisterAttribute<string>("inc", AttributeOptions.AllowMultiple);
                if (extra != null) extra(this);
            }

            public void Register<T>(string name, params AttributeOptions[] options) { RegisterAttribute<T>(name, options); }
            public bool Switch(string name) { return GetSwitchValue(name); }
            public T Value<T>(string name) { return GetAttributeValue<T>(name); }
            public T[] All<T>(string name) { return GetAllValues<T>(name); }
        }

        /// <summary>
        /// The finally clears extra even when construction throws, as several callers expect, so a
        /// failed parse never leaks its registration into the next Handler on this thread.
        /// </summary>
        static Handler Parse(Action<Handler> register, params string[] args)
        {
            extra = register;
            try { return new Handler(args); }
            finally { extra = null; }
        }

        [Fact]
        public void ParsesSwitchesAttributesAndPlainArguments()
        {
            // At least 1 and at most 2 plain arguments are allowed, and the two arguments without
            // a slash fall inside that. An attribute's value is everything after the first colon,
            // so /out:c:\x gives c:\x with its own colon kept.
            var h = new Handler(new[] { "a.txt", "/v", "/out:c:\\x", "/inc:a", "/n:5", "/inc:b", "b.txt" }, 1, 2);

            Assert.Equal(new[] { "a.txt", "b.txt" }, h.PlainParams);
            Assert.True(h.Switch("v"));
            Assert.Equal("c:\\x", h.Value<string>("out"));
            Assert.Equal(80, h.Value<int>("port"));
            Assert.Equal(5, h.Value<int?>("n"));
            Assert.Equal(new[] { "a", "b" }, h.All<string>("inc"));
        }

        /// <summary>
        /// One case per rule: a value that is not an int, an unregistered name, a value on a
        /// switch, an attribute with no value, a second /out (the message quotes the second one),
        /// three plain arguments over the maximum of 2, and none under the minimum of 1.
        /// </summary>
        [Theory]
        [InlineData("Invalid parameter: /port:x", "/port:x")]
        [InlineData("Invalid parameter: /other", "/other")]
        [InlineData("Invalid parameter: /v:1", "/v:1")]
        [InlineData("Invalid parameter: /out", "/out")]
        [InlineData("Duplicate attribute: /out:b", "/out:a", "/out:b")]
        [InlineData("Invalid number of arguments.", "a", "b", "c")]
        [InlineData("Invalid number of arguments.")]
        public void RejectsBadInput(string message, params string[] args)
        {
            var ex = Assert.Throws<CommandLineException>(() => new Handler(args, 1, 2));
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void RejectsAMissingRequiredAttribute()
        {
            Action<Handler> register = x => x.Register<string>("key", AttributeOptions.Required);

            var ex = Assert.Throws<CommandLineException>(() => Parse(register, "/v"));
            Assert.Equal("Missing required attribute: /key", ex.Message);
            Assert.Equal("k", Parse(register, "/key:k").Value<string>("key"));
        }

        [Fact]
        public void RejectsMisuseByTheDerivedParser()
        {
            // With no bounds, an empty argument list is accepted. The checks below cover an
            // unknown switch name, All on an attribute without AllowMultiple, a name already taken
            // by the switch "v", and a double attribute given a value.
            var h = new Handler(new string[0]);
            Assert.Throws<InvalidOperationException>(() => h.Switch("none"));
            Assert.Throws<InvalidOperationException>(() => h.All<string>("out"));
            Assert.Throws<ArgumentException>(() => Parse(x => x.Register<string>("v")));
            Assert.Throws<InvalidOperationException>(() => Parse(x => x.Register<double>("d"), "/d:1.5"));
        }
    }

    public class WildcardParserTests
    {
        /// <summary>
        /// Patterns are tried in list order, and a leading ! rejects what it matches: EURGBP fails
        /// on !EURGBP before EUR.* is reached. XEURUSD fails, so a pattern must match from the
        /// start of the text, and a list opening with [ does not match EURUSD although EUR.* would.
        /// </summary>
        [Theory]
        [InlineData("!EURGBP, EUR.*", "EURUSD", true)]
        [InlineData("!EURGBP, EUR.*", "EURGBP", false)]
        [InlineData("!EURGBP, EUR.*", "XEURUSD", false)]
        [InlineData("[, EUR.*", "EURUSD", false)]
        public void FirstMatchingPatternDecides(string patterns, string text, bool expected)
        {
            Assert.Equal(expected, new WildcardParser(patterns).Match(text));
        }
    }

    public class XmlSerializerTests
    {
        public class Settings
        {
            public string Name;
            public int Port;
            public List<string> Symbols;
        }

        static void AssertSame(Settings expected, Settings actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Port, actual.Port);
            Assert.Equal(expected.Symbols, actual.Symbols);
        }

        static readonly Settings sample = new Settings { Name = "Grüße <&>", Port = 443, Symbols = new List<string> { "EURUSD", "GBPJPY" } };

        [Fact]
        public void RoundTripsThroughAString()
        {
            var xml = ObjectSerializer.ToXmlString(sample);

            Assert.Contains("<Port>443</Port>", xml);
            AssertSame(sample, ObjectSerializer.FromXmlString<Settings>(xml));
        }

        [Fact]
        public void RoundTripsThroughAFile()
        {
            var file = Path.GetTempFileName();
            try
            {
                var serializer = new XmlToFileSerializer<Settings>();
                serializer.Serialize(sample, file);
                AssertSame(sample, serializer.Deserialize(file));
            }
            finally { File.Delete(file); }
        }
    }
}
