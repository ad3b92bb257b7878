/*
 * Runs the converter's entry point in the same process and checks what it writes to the console,
 * its output file and its exit code. RunMain captures standard output around a single call, and
 * the failure test also captures standard error and resets the exit code afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ToASCII.Tests
{
    public class ProgramTests
    {
        static string RunMain(params string[] args)
        {
            // Main is reached by reflection because it is a private static method. Its own catch
            // turns the missing-argument failure into a message, so Invoke does not throw here.
            var main = Assembly.Load("ToASCII").GetType("ToASCII.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(output);
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(saved); }
            return output.ToString();
        }

        [Fact]
        public void ConvertsNonAsciiCharactersToQuestionMarks()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var input = Path.Combine(dir, "in.txt");
            var output = Path.Combine(dir, "out.txt");
            File.WriteAllText(input, "Grüße, Zoë\nplain\n");

            var printed = RunMain(input, output);

            Assert.Equal("File " + input + " has been converted to ASCII Encoding" + Environment.NewLine, printed);
            // ü, ß and ë each become one '?', and the trailing newline produces no third line.
            Assert.Equal(new[] { "Gr??e, Zo?", "plain" }, File.ReadAllLines(output));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MissingArgumentsFailWithAMessageAndExitCode()
        {
            var error = new StringWriter();
            var saved = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.Equal("", RunMain());
                Assert.Equal(1, Environment.ExitCode);
            }
            finally
            {
                Console.SetError(saved);
                // ExitCode belongs to the whole process, so it is set back to 0 for the tests that
                // run later.
                Environment.ExitCode = 0;
            }
            Assert.NotEqual("", error.ToString());
        }
    }
}
