/*
 * Entry point that enforces a single running instance with a named mutex. If another process holds
 * the mutex, WaitOne(0) fails at once and Main exits without showing anything.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace GarteTor
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Mutex mutex = new Mutex(false, "DalreRio");
      try
      {
        if (mutex.WaitOne(0, false))
        {
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          string[] args = Environment.GetCommandLineArgs();

          // GetCommandLineArgs puts the program path at index 0, so the form gets true only when
          // no arguments were given.
          using (ListenerForm f = new ListenerForm(args.Length <= 1))
          {
            Application.Run(f);
          }
        }
      }
      finally
      {
        if (mutex != null)
        {
          mutex.Close();
          mutex = null;
        }
      }
    }
  }
}
