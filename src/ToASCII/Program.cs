/*
 * Copies a text file line by line into a new ASCII-encoded file, using the first two arguments as
 * source and destination paths; any failure prints its message to standard error and sets exit
 * code 1.
 */
using System;
using System.IO;
using System.Text;

namespace ToASCII
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // With fewer than two arguments this throws, and the catch reports it.
                string FileName = args[0];
                string NewName = args[1];

                // FileShare.ReadWrite lets the source open even while another process writes it;
                // the destination is overwritten.
                using (var stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                using (StreamWriter streamWriter = new StreamWriter(NewName, false, System.Text.Encoding.ASCII))
                    while (!reader.EndOfStream)
                    {
                        // Every line, including the last, ends with Environment.NewLine, and
                        // characters outside ASCII become '?'.
                        streamWriter.WriteLine(reader.ReadLine());
                    }

                Console.WriteLine(String.Format("File {0} has been converted to ASCII Encoding", FileName));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
