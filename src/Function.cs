namespace SelbeBex.Common
{
    using System;

    public static class Function
    {
        // Ends the console line that the caller began with Console.Write.
        public static void WriteInfo(string msg)
        {
            Console.WriteLine(msg);
        }

        // Writes an error message as a line to standard error.
        public static void WriteError(string msg)
        {
            Console.Error.WriteLine(msg);
        }
    }
}
