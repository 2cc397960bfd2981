/*
 * Starts the Windows Forms message loop with a MainForm window; if it throws, debugging tips are
 * printed and the same exception is rethrown.
 */
using System;
using System.Windows.Forms;
using Cobra.Lang;

public class MotoStopWatch
{
    #region Methods

    [STAThread]
    public static void Main()
    {
        try {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
        catch {
            CobraCore.PrintDebuggingTips();
            throw;
        }
    }

    #endregion Methods
}
