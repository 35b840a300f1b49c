// Stand-in for the host's session (CIA_CSS): carries the parts' RPC calls to the server stand-in
// (StandIn.RpcServer) and finds the host's services by ProgId.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using StandIn;

namespace CIA_CSS
{
    public partial interface ICSS_Session
    {
        int SessionID { get; }
        object FindServiceByProgID(string progId);
        string CallRPCStr(string rpc, params object[] args);
        string CallRPCList(string rpc, params object[] args);
    }

    public interface CSS_Session : ICSS_Session
    {
    }

    public interface ICSS_Server
    {
        CSS_Session Session { get; }
    }

    public class CSS_ServerClass : ICSS_Server
    {
        public CSS_Session Session => CSS_SessionClass.Current;
    }

    public partial class CSS_SessionClass : CSS_Session
    {
        public static CSS_SessionClass Current { get; } = new CSS_SessionClass();

        private readonly Dictionary<string, object> _services = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public int SessionID => 1;

        /// <summary>
        /// The context objects by their ProgIds; any other service is the class of a loaded
        /// assembly that carries that ProgId, made once.
        /// </summary>
        public object FindServiceByProgID(string progId)
        {
            switch (progId.ToUpperInvariant())
            {
                case "CSS_PATIENT.PATIENT": return HostContext.Patient;
                case "CSS_ENCOUNTER.ENCOUNTER": return HostContext.Encounter;
                case "CSS_USER.USER": return HostContext.User;
                case "CSS_SITE.SITE": return HostContext.Site;
            }
            lock (_services)
            {
                if (!_services.TryGetValue(progId, out var service))
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                        .FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                            .Cast<ProgIdAttribute>().Any(p => string.Equals(p.Value, progId, StringComparison.OrdinalIgnoreCase)));
                    service = type == null ? null : Activator.CreateInstance(type);
                    _services[progId] = service;
                }
                return service;
            }
        }

        public string CallRPCStr(string rpc, params object[] args)
        {
            return string.Join("\r\n", RpcServer.Call(rpc, args));
        }

        /// <summary>The reply lines as comma text (MSC.VC.Common.Utility.CommaTextToList reads it).</summary>
        public string CallRPCList(string rpc, params object[] args)
        {
            return MSC.VC.Common.Utility.ListToCommaText(RpcServer.Call(rpc, args));
        }
    }
}
