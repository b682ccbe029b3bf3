/*
 * Starts the Windows Forms app: it logs to ip_debug.log in the application directory at Debug
 * level, then exits with a warning unless the current Windows user is in the Administrators role,
 * and otherwise runs the main form until it closes.
 */
using System;
using System.Windows.Forms;
using System.Management;
using System.IO;

namespace IPSetTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, so it comes ahead of the message boxes
            // and the form below.
            Application.SetCompatibleTextRenderingDefault(false);
            
            // Initialize logger
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ip_debug.log");
            // At Debug level every Logger call is written, including the stack-trace line that
            // Error(message, ex) adds.
            Logger.Initialize(logPath, Logger.LogLevel.Debug);
            Logger.Log("Application starting");
            
            // Check if already running as administrator
            if (!IsAdministrator())
            {
                MessageBox.Show("This application requires administrator privileges to modify network settings.\n\nPlease right-click the application and select 'Run as administrator'.", 
                    "Administrator Privileges Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                Application.Run(new IPSetToolForm());
            }
            catch (Exception ex)
            {
                // Exceptions escaping the form are only shown here, not written to the log.
                MessageBox.Show("An error occurred: " + ex.Message + "\n\n" + ex.StackTrace, "Application Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static bool IsAdministrator()
        {
            try
            {
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch
            {
                // Any failure while reading the identity counts as not being an administrator, so
                // the app shows the warning and exits.
                return false;
            }
        }
    }
}
