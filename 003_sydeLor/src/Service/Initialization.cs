/*
 * Runs the Init of the medication RPC calls, the allergy RPC calls and the visit context, in that
 * order.
 */
using sydeLor.Model.Problems;
using sydeLor.Service.Medications;
using System.Windows;

namespace sydeLor.Service
{
    public static class Initialization
    {
        public static void InitializeServices()
        {
            MedsRpcCalls.Init();
            AllergyRpcCalls.Init();
            VisitContext.Init();
        }
    }
}
