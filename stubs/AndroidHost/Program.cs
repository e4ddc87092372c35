// The start of the app on this machine (see Host): it prints the host's lines on standard output and what went wrong
// on standard error, and takes one page call or host command per line of standard input, each in turn when the app
// is done with the one before (or a minute has passed). It ends with its input.
using System;

namespace AndroidHost
{
    public static class Program
    {
        private static readonly TimeSpan CallTimeout = TimeSpan.FromMinutes(1);

        public static void Main()
        {
            var host = new Host();
            host.Printed += line => Console.Out.WriteLine(line);
            host.Failed += e => Console.Error.WriteLine("error " + e);
            host.Start();

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (!host.Dispatch(line).Wait(CallTimeout))
                {
                    Console.Error.WriteLine("still busy after " + CallTimeout.TotalSeconds + " s with: " + line);
                }
            }
        }
    }
}
