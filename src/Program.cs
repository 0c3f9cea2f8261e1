using System;

namespace RS3
{
    /// <summary>
    /// The start: <c>RS3 &lt;project.rs3v3&gt; &lt;command&gt;…</c> runs the typed commands on one project, in order.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: RS3 <project.rs3v3> <command>...");
                return 1;
            }
            Console.Error.WriteLine("unknown command: " + args[1]);
            return 1;
        }
    }
}
