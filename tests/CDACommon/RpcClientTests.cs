/*
 * Drives RpcClient against the test Server. Server.Replies takes a script in which each "== NAME"
 * line is followed by the reply lines for that RPC. Server.Calls lists each call's parameters
 * joined by " | ". Foreground calls convert a reply to bool, int, string, list or text. Background
 * calls are queued, run in order on a loop and answered through callbacks, and CancelQueuedRpcs
 * drops calls that are still waiting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using CDACommon.VueCentric;
using Tests.Support;
using Xunit;

namespace Tests.CDACommon
{
    public class RpcClientTests
    {
        [Fact]
        public void ForegroundCallsAnswerWithTheTypeAsked()
        {
            // Here "1" must read as true, "45" as an int, and the two lines under ORWPT LIST as
            // two list items.
            Server.Replies("== BEHOART DUPCHK\n1\n== ORWPT AGE\n45\n== ORWPT NAME\nDOE,JANE\n== ORWPT LIST\nA\nB, C\n");
            var list = new ArrayList();

            Assert.True(RpcClient.CallBool("BEHOART DUPCHK", "42", "PENICILLIN"));
            Assert.Equal(45, RpcClient.CallInt("ORWPT AGE", "42"));
            Assert.Equal("DOE,JANE", RpcClient.CallString("ORWPT NAME", "42"));
            Assert.Equal(new[] { "A", "B, C" }, RpcClient.CallList("ORWPT LIST"));
            // CallText joins the reply lines with CRLF.
            Assert.Equal("A\r\nB, C", RpcClient.CallText("ORWPT LIST"));
            // This overload fills the list it is given instead of returning a new one, and "x" is
            // passed as the call's parameter.
            RpcClient.CallList("ORWPT LIST", list, "x");
            Assert.Equal(new object[] { "A", "B, C" }, list.ToArray());
            // The two parameters of the DUPCHK call are recorded as the single string "42 |
            // PENICILLIN".
            Assert.Equal(new[] { "42 | PENICILLIN" }, Server.Calls("BEHOART DUPCHK"));
        }

        [Fact]
        public void BackgroundCallsRunInQueueOrderAndCallBack()
        {
            Server.Replies("== ORWPT AGE\n45\n== ORWPT NAME\nDOE,JANE\n== ORWPT LIST\nA\nB\n== BEHOART DUPCHK\n0\n");
            var results = new List<string>();
            var done = new ManualResetEventSlim();

            RpcClient.BackgroundCallString("ORWPT NAME", s => results.Add(s), "42");
            RpcClient.BackgroundCallInt("ORWPT AGE", i => results.Add(i.ToString()));
            RpcClient.BackgroundCallList("ORWPT LIST", l => results.Add(string.Join("+", l)));
            // The last queued call sets the event, so once it fires every earlier callback has run
            // if the queue keeps its order. Its reply "0" reads as False.
            RpcClient.BackgroundCallBool("BEHOART DUPCHK", b => { results.Add(b.ToString()); done.Set(); });

            Assert.True(done.Wait(5000));
            // Results follow queue order, not the order of the replies in the script.
            Assert.Equal(new[] { "DOE,JANE", "45", "A+B", "False" }, results);
            Assert.Equal(new[] { "42" }, Server.Calls("ORWPT NAME"));
        }

        [Fact]
        public void CancelledQueuedCallsAreNeitherMadeNorAnswered()
        {
            Server.Replies("== ORWPT NAME\nDOE,JANE\n");
            var answered = 0;
            // A 200 ms interval, instead of the 25 set back below, holds the loop in a pause long
            // enough for the queued calls to be cancelled before it wakes.
            RpcClient.BackgroundLoopInterval = 200;
            try
            {
                Thread.Sleep(250); // the background loop is now in one of its long pauses
                RpcClient.BackgroundCallString("ORWPT NAME", s => answered++, "1");
                RpcClient.BackgroundCallString("ORWPT NAME", s => answered++, "2");
                RpcClient.CancelQueuedRpcs();
                // 600 ms spans three 200 ms intervals, so the calls would have been made by now
                // had they stayed queued.
                Thread.Sleep(600);
            }
            finally
            {
                RpcClient.BackgroundLoopInterval = 25;
            }

            Assert.Equal(0, answered);
            Assert.Empty(Server.Calls("ORWPT NAME"));
        }

        [Fact]
        public void AsyncCallAnswersThroughItsCallback()
        {
            Server.Replies("== ORQQPL LIST\nASTHMA\nHYPERTENSION\n");
            string data = null;
            var done = new ManualResetEventSlim();

            // Parameters are passed as an object array. The callback is expected to receive the
            // reply lines quoted and comma-separated rather than newline-joined.
            RpcClient.CallStringAsync("ORQQPL LIST", new object[] { "42", "A" }, d => { data = d; done.Set(); });

            Assert.True(done.Wait(5000));
            Assert.Equal("\"ASTHMA\",\"HYPERTENSION\"", data);
            Assert.Equal(new[] { "42 | A" }, Server.Calls("ORQQPL LIST"));
        }
    }
}
