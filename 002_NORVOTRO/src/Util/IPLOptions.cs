/*
 * How the problem list loads, from the host program's command line: an argument naming an option
 * (AsyncAlways, AsyncNever, LoadFullInpatient, LoadFullOutpatient; case ignored, with or without a
 * leading / or -) turns it on. By default problems load as stubs, in the background when hidden.
 */
using System;
using System.Linq;

namespace NORVOTRO.Util
{
    public class IPLOptions
    {
        public bool AsyncAlways { get; set; }
        public bool AsyncNever { get; set; }
        public bool LoadFullInpatient { get; set; }
        public bool LoadFullOutpatient { get; set; }

        public static IPLOptions FromProcessArguments()
        {
            var args = Environment.GetCommandLineArgs().Skip(1).Select(a => a.TrimStart('/', '-').ToUpperInvariant()).ToList();
            return new IPLOptions
            {
                AsyncAlways = args.Contains("ASYNCALWAYS"),
                AsyncNever = args.Contains("ASYNCNEVER"),
                LoadFullInpatient = args.Contains("LOADFULLINPATIENT"),
                LoadFullOutpatient = args.Contains("LOADFULLOUTPATIENT")
            };
        }
    }
}
