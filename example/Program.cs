/*
 * Reads a file path, and optionally a protocol code and convert command, from the command line,
 * asks EodConvertor for the format and prints its three outputs joined by spaces.
 */
using System;
using FormatFinder;

namespace Example
{
    // Usage: dotnet run --project example -- FILE [PROTOCOL_CODE CONVERT_COMMAND]
    // Prints the format picked for FILE as "dep name marker".
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Two arguments are rejected: the protocol code and convert command must be given
            // together or not at all, and any other count exits with code 1.
            if (args.Length != 1 && args.Length != 3)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- FILE [PROTOCOL_CODE CONVERT_COMMAND]");
                return 1;
            }
            string dep;
            string name;
            string marker;
            if (args.Length == 3)
            {
                // The extra two arguments go in as the optional parameters, which can change the
                // result for the same file name.
                new EodConvertor().GetFormatName(args[0], out dep, out name, out marker, args[1], args[2]);
            }
            else
            {
                new EodConvertor().GetFormatName(args[0], out dep, out name, out marker);
            }
            Console.WriteLine(dep + " " + name + " " + marker);
            return 0;
        }
    }
}
