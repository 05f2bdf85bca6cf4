/*
 * Finds SwingTweaks.ps1 beside the executable and runs it in an in-process PowerShell runspace on
 * the calling STA thread. A missing script or a startup exception shows an error dialog and
 * returns 1. Script errors are shown only if the script has not set SWING_WINDOW_SHOWN to "1", and
 * still return 0.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

/// <summary>
///   The Sw1ng Tweaks launcher.  Hosts PowerShell in-process and runs
///   SwingTweaks.ps1 from the program's folder on an STA runspace that uses
///   the current thread.
/// </summary>
internal static class Launcher
{
    private const int ExitOk = 0;
    private const int ExitFailure = 1;

    [STAThread]
    private static int Main()
    {
        // BaseDirectory is the executable's folder rather than the working directory, so starting
        // from a shortcut elsewhere still finds the script.
        string root = AppDomain.CurrentDomain.BaseDirectory;
        string script = Path.Combine(root, "SwingTweaks.ps1");

        if (!File.Exists(script))
        {
            MessageBox.Show(
                "SwingTweaks.ps1 was not found next to this program.\n\n" +
                "Keep SwingTweaks.exe in its folder, with the core and tweaks folders beside it.",
                "Sw1ng Tweaks",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return ExitFailure;
        }

        try
        {
            InitialSessionState state = InitialSessionState.CreateDefault();

            // Bypass applies to this process only, so the script runs
            // regardless of the policy configured on the machine.
            state.ExecutionPolicy = Microsoft.PowerShell.ExecutionPolicy.Bypass;

            using (Runspace runspace = RunspaceFactory.CreateRunspace(state))
            using (PowerShell shell = PowerShell.Create())
            {
                runspace.ApartmentState = ApartmentState.STA;
                // UseCurrentThread runs the script on Main's thread, which the STAThread attribute
                // makes STA, as Windows Forms requires.
                runspace.ThreadOptions = PSThreadOptions.UseCurrentThread;
                runspace.Open();

                shell.Runspace = runspace;
                shell.AddCommand(script);

                // Invoke blocks until the script ends, so any window it opens runs here, and the
                // pipeline output is discarded.
                shell.Invoke();

                // Only the first error record is shown; the script runs in this process, so an
                // environment variable it sets is visible here.
                if (shell.Streams.Error.Count > 0 && shell.HadErrors && !WindowWasShown())
                {
                    MessageBox.Show(
                        "Sw1ng Tweaks could not start.\n\n" + shell.Streams.Error[0],
                        "Sw1ng Tweaks",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            return ExitOk;
        }
        catch (Exception error)
        {
            MessageBox.Show(
                "Sw1ng Tweaks could not start.\n\n" + error.Message,
                "Sw1ng Tweaks",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return ExitFailure;
        }
    }

    private static bool WindowWasShown()
    {
        // An unset variable returns null, which compares unequal to "1", giving false.
        return string.Equals(Environment.GetEnvironmentVariable("SWING_WINDOW_SHOWN"), "1", StringComparison.Ordinal);
    }
}
