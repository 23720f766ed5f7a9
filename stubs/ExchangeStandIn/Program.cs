// Launcher of the Exchange stand-in: opens a local runspace with the stand-in cmdlets
// (ExchangeStandIn.psm1) in place of the remote Exchange shell, hands it to the Exchange sensor
// (008) and runs the sensor's Main with the given arguments.
using System.IO;
using System.Management.Automation.Runspaces;
using ExchangeSensorPS;

namespace ExchangeStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var state = InitialSessionState.CreateDefault();
            state.ImportPSModule(new[] { Path.Combine(System.AppContext.BaseDirectory, "ExchangeStandIn.psm1") });
            var runspace = RunspaceFactory.CreateRunspace(state);
            // The sensor opens the runspace after reading its arguments; the stand-in then gets the
            // credential the sensor would log on with.
            runspace.StateChanged += (sender, e) =>
            {
                if (e.RunspaceStateInfo.State == RunspaceState.Opened)
                    runspace.SessionStateProxy.SetVariable("StandInLogon", new[] {
                        Lordalix.Config.Config.Instance["username"] as string, Lordalix.Config.Config.Instance["password"] as string });
            };
            ExchangeSensorProgram.Runspace = runspace;
            return ExchangeSensorProgram.Main(args);
        }
    }
}
