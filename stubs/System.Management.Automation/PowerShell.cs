// Stand-in for Windows PowerShell's hosting API, missing under Mono: only the members the
// launcher calls. Invoke() hands the script to the real PowerShell tool, pwsh.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace Microsoft.PowerShell
{
    public enum ExecutionPolicy { Bypass }
}

namespace System.Management.Automation.Runspaces
{
    public enum PSThreadOptions { UseCurrentThread }

    public class InitialSessionState
    {
        public Microsoft.PowerShell.ExecutionPolicy ExecutionPolicy { get; set; }
        public static InitialSessionState CreateDefault() => new InitialSessionState();
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(InitialSessionState state) => new Runspace { State = state };
    }

    public class Runspace : IDisposable
    {
        internal InitialSessionState State;
        public ApartmentState ApartmentState { get; set; }
        public PSThreadOptions ThreadOptions { get; set; }
        /// <summary>
        /// Open does nothing in this stub, unlike PowerShell, which readies the runspace; the
        /// apartment and thread options are ignored too.
        /// </summary>
        public void Open() { }
        public void Dispose() { }
    }
}

namespace System.Management.Automation
{
    public class PSDataStreams
    {
        public List<string> Error { get; } = new List<string>();
    }

    public class PowerShell : IDisposable
    {
        // The child prints it after the script, even when that throws; its environment follows.
        private const string EnvironmentMarker = "--- environment ---";
        private string command;
        public Runspace Runspace { get; set; }
        public PSDataStreams Streams { get; } = new PSDataStreams();
        public bool HadErrors => Streams.Error.Count > 0;
        public static PowerShell Create() => new PowerShell();
        public void Dispose() { }

        /// <summary>
        /// Each call replaces the stored command, unlike PowerShell, which appends another command
        /// to the pipeline.
        /// </summary>
        public PowerShell AddCommand(string command)
        {
            this.command = command;
            return this;
        }

        /// <summary>
        /// Unlike PowerShell, which returns the output objects, this writes the script's output
        /// lines to the console and returns nothing.
        /// </summary>
        public void Invoke()
        {
            var start = new ProcessStartInfo("pwsh", "-NoProfile -NonInteractive -ExecutionPolicy " +
                Runspace.State.ExecutionPolicy + " -Command \"try { & '" + command.Replace("'", "''") + "' } finally { '" +
                EnvironmentMarker + "'; Get-ChildItem env: | ForEach-Object { $_.Name + '=' + $_.Value } }\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["NO_COLOR"] = "1";
            using (Process child = Process.Start(start))
            {
                child.ErrorDataReceived += (sender, line) => { if (line.Data != null) Streams.Error.Add(line.Data); };
                child.BeginErrorReadLine();
                string output;
                while ((output = child.StandardOutput.ReadLine()) != null && output != EnvironmentMarker)
                    Console.WriteLine(output);
                while ((output = child.StandardOutput.ReadLine()) != null)
                {
                    string[] variable = output.Split(new[] { '=' }, 2);
                    if (variable.Length == 2)
                        Environment.SetEnvironmentVariable(variable[0], variable[1]);
                }
                child.WaitForExit();
            }
        }
    }
}
