namespace SelbeBex.Search
{
    using SelbeBex.Server;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public class Program
    {
        private static List<string> _records;

        // Loads the records from data.txt beside the program, one a line, skipping blank lines.
        public static void Init()
        {
            List<string> records = new List<string>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "data.txt")))
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    records.Add(line);
                }
            }
            _records = records;
        }

        // Returns the records that hold every key, ignoring case, in file order, one a line.
        public static string Do(string keys)
        {
            string[] words = keys.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            List<string> found = new List<string>();
            foreach (string record in _records)
            {
                bool all = true;
                foreach (string word in words)
                {
                    if (record.IndexOf(word, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        all = false;
                        break;
                    }
                }
                if (all)
                {
                    found.Add(record);
                }
            }
            return string.Join("\n", found);
        }

        // With no argument one server runs on port 5000; with a number N, N servers run on
        // ports 5000 to 5000 + N - 1.
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Start.Begin();
                return;
            }
            new Start().Init(int.Parse(args[0]), Init, Do);
            // The listeners run on pool threads, so the process is kept alive here.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
