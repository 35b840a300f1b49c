/*
 * Reads and writes named parameters through three remote procedures, sending the entity level as
 * the code from ToCode. Each synchronous method returns the remote result directly. The callback
 * variants go through BackgroundCallString and hand the resulting string to the supplied callback.
 * Reads default to the All level and writes to the User level.
 */
using System;
using System.Collections.Generic;

namespace CDACommon.VueCentric
{
    public class XParRepository : IXParRepository
    {
        private const string RPC_GET = "CIAVMRPC GETPAR";
        private const string RPC_SET = "CIAVMRPC SETPAR";
        private const string RPC_GETLIST = "CIAVMRPC GETPARLI";


        public string GetPar(string parName, XParEntity parLevel = XParEntity.All) {
            return RpcClient.CallString(RPC_GET, parName, parLevel.ToCode());
        }

        public void GetPar(string parName, Action<string> callback, XParEntity parLevel = XParEntity.All) {
            RpcClient.BackgroundCallString(RPC_GET, callback, parName, parLevel.ToCode());
        }

        public string SetPar(string parName, string value, XParEntity parLevel = XParEntity.User) {
            return RpcClient.CallString(RPC_SET, parName, value, parLevel.ToCode());
        }

        /// <summary>
        /// The callback comes before value so that the level can stay the last, optional parameter.
        /// </summary>
        public void SetPar(string parName, Action<string> callback, string value,  XParEntity parLevel = XParEntity.User) {
            RpcClient.BackgroundCallString(RPC_SET, callback, parName, value, parLevel.ToCode());
        }
        /// <summary>
        /// Returns the remote call's list result for the parameter. Unlike the other members, it
        /// has no callback variant.
        /// </summary>
        public IList<string> GetList(string parName, XParEntity parLevel = XParEntity.All) {
            return RpcClient.CallList(RPC_GETLIST, parName, parLevel.ToCode());
        }
    }
}
