using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalreVel.Broker.Common.Client;
using CalreVel.Broker.Common.Network;
using Rad.RPCBroker;
using Tests.Common;
using Xunit;

namespace Broker.Tests
{
    /// <summary>
    /// Starts the passthrough web stand-in on a free loopback port for the tests of 015's web path.
    /// </summary>
    public sealed class WebStandIn : IDisposable
    {
        private readonly Process _process;

        public WebStandIn()
        {
            _process = Process.Start(new ProcessStartInfo("mono",
                "PassthroughWeb.exe -port=0 -access=ac1 -verify=vc1 -duz=42 -name=DOE,JANE -division=500")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Port = int.Parse(Regex.Match(_process.StandardOutput.ReadLine(), @":(\d+)/").Groups[1].Value);
        }

        public int Port { get; }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }

    public class BrokerTests : IClassFixture<WebStandIn>
    {
        private readonly WebStandIn _web;

        public BrokerTests(WebStandIn web)
        {
            _web = web;
        }

        /// <summary>Runs the example host from another folder (015 then finds the sign-on stand-in beside itself).</summary>
        private string RunExample(out int exitCode, params string[] login)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, login);
            string output = Run.Mono("Rad.RPCBroker.Example.exe", "-list=CT_TP,TEST1_IP", out exitCode, null, Path.GetTempPath(), ("RAD_LOGIN_FILE", file));
            File.Delete(file);
            return output.Replace("\r\n", "\n");
        }

        [Fact]
        public void ExampleHost_LaunchesAuthenticatesAndExecutes()
        {
            int exitCode;
            string output = RunExample(out exitCode, "access=ac1", "verify=vc1", "host=127.0.0.1", "port=" + _web.Port, "site=500", "division=500");
            Assert.Contains("Launch: True\nLoginContext: access ac1, host 127.0.0.1, port " + _web.Port + ", site 500, division 500", output);
            Assert.Contains("UserDataContext: DUZ 42, name DOE,JANE, division 500, server 127.0.0.1, port " + _web.Port + ", connected True", output);
            Assert.Contains("Execute WELDANIX USER DATA: 1|2\nCT_TP\nTEST1_IP", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void Launch_NeedsEveryCredentialLine()
        {
            int exitCode;
            // Without the division line, Launch reports False, the division prints empty, and the
            // process exits with 1.
            string output = RunExample(out exitCode, "access=ac1", "verify=vc1", "host=127.0.0.1", "port=" + _web.Port, "site=500");
            Assert.Contains("Launch: False\nLoginContext: access ac1, host 127.0.0.1, port " + _web.Port + ", site 500, division \n", output);
            Assert.Equal(1, exitCode);
        }

        private RPCBrokerCom2 WebBroker(string verify)
        {
            return new RPCBrokerCom2
            {
                UseBroker = false,
                UserContext = new UserContext { UserName = "ac1", Password = verify },
                ServerContext = new ServerContext { HostName = "127.0.0.1", Port = _web.Port, SiteNumber = "500" }
            };
        }

        /// <summary>
        /// A literal becomes a Type 0 parameter and the list a Type 1 parameter, in that order; a
        /// null literal with no list gives an empty Params array, and Rpc("X", "x^1.0") gives one
        /// Type 0 parameter.
        /// </summary>
        private static RPCBrokerContext Rpc(string name, string literal, params string[] list)
        {
            var parameters = new System.Collections.Generic.List<RPCBrokerParamContext>();
            if (literal != null)
                parameters.Add(new RPCBrokerParamContext { Type = 0, Values = new[] { literal } });
            if (list.Length > 0)
                parameters.Add(new RPCBrokerParamContext { Type = 1, Values = list });
            return new RPCBrokerContext { MethodName = name, Params = parameters.ToArray() };
        }

        [Fact]
        public void ErrorReplies_GiveNoUser_AndReachTheCaller()
        {
            UserDataContext user;
            string output;

            var wrongVerify = WebBroker("wrong");
            // A refused sign-on leaves user null instead of throwing, and the following Execute
            // returns the server's "0^0~" error text as its output.
            wrongVerify.Authenticate(Rpc("WELDANIX USER2", "x^1.0"), out user);
            Assert.Null(user);
            wrongVerify.Execute(Rpc("WELDANIX USER DATA", "3^^63^", "A"), out output);
            Assert.Equal("0^0~Not a valid ACCESS CODE/VERIFY CODE pair.", output);

            var broker = WebBroker("vc1");
            broker.Authenticate(Rpc("WELDANIX NO SUCH RPC", "x"), out user);
            Assert.Null(user);
            broker.Execute(Rpc("WELDANIX NO SUCH RPC", "x"), out output);
            Assert.StartsWith("0^0~Invalid transaction", output);
        }

        [Fact]
        public void Execute_SendsACallWhoseOnlyParameterIsAList()
        {
            string output;
            // A null literal leaves the list as the call's only parameter, and its values come
            // back after "1|2", one per line.
            WebBroker("vc1").Execute(Rpc("WELDANIX USER DATA", null, "A", "B"), out output);
            Assert.Equal("1|2\nA\nB", output);
        }

        [Fact]
        public async Task BrokerConnect_EndsWhenTheHelperExitsWithoutReady()
        {
            // The sign-on stand-in exits without printing "Ready", as the login helper does when it cannot start.
            var external = new CalreVelViewerServiceExternal { ViewerPath = Path.Combine(Run.Dir, "Rad.CalreVel.Login", "Rad.CalreVel.Login.exe") };
            // Connect runs on a pool thread so that a hang cannot block the test itself.
            Task connect = Task.Run(() => external.Connect());
            // If the 60 s delay finishes first, WhenAny returns the delay task and the assertion
            // fails, which is how a Connect that waits forever for "Ready" shows up.
            Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(60000)));
            Assert.False(external.IsConnected);
        }

        [Fact]
        public void BrokerHost_StartsAgainAfterAFailedStart()
        {
            // A base address that is no pipe makes opening fail; a second Start must try again, not return as if hosting.
            var host = new CalreVelViewerServiceHost(new CalreVelViewerService(null), "http://localhost/CalreVelBrokerService/{id}");
            // Both calls must throw; a second call that returned quietly would mean Start took the
            // failed first attempt for a running host.
            Assert.ThrowsAny<Exception>(() => host.Start());
            Assert.ThrowsAny<Exception>(() => host.Start());
        }
    }
}
