using System;
using System.IO;
using System.Linq;
using StandIn;
using Xunit;

// The tests share the stand-ins' static state (reply file, call log, context), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Support
{
    /// <summary>Points the server stand-in at a reply file a test writes, and reads its call log.</summary>
    public static class Server
    {
        /// <summary>Uses text as the reply file (format in the README), clears the call log and answers dialogs with "yes".</summary>
        public static void Replies(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), "replies-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            Environment.SetEnvironmentVariable("HOST_RPC_REPLIES", path);
            Environment.SetEnvironmentVariable("HOST_DIALOG_ANSWER", "yes");
            lock (RpcServer.Calls)
                RpcServer.Calls.Clear();
            lock (Dialogs.Shown)
                Dialogs.Shown.Clear();
        }

        /// <summary>The arguments of every call of rpc so far, as the call log shows them.</summary>
        public static string[] Calls(string rpc)
        {
            lock (RpcServer.Calls)
                return RpcServer.Calls.Where(c => c.StartsWith(rpc + " <- ")).Select(c => c.Substring(rpc.Length + 4)).ToArray();
        }

        /// <summary>Sets the context a test runs in: patient, encounter, user, site handles.</summary>
        public static void Context(int patient = 42, int encounter = 7, int user = 3, int site = 1)
        {
            HostContext.Patient.Handle = patient;
            HostContext.Encounter.Handle = encounter;
            HostContext.Encounter.Prepared = true;
            HostContext.User.Handle = user;
            HostContext.Site.Handle = site;
        }
    }
}
