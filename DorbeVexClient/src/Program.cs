using System;
using System.Windows.Forms;
using DorbeVex.Common.Exceptions;

static class Program
{
  [STAThread]
  static void Main(string[] args)
  {
    try
    {
      Application.Run(new LoginApplicationContext(args));
    }
    catch (ApplicationShutdownException)
    {
      // The user quit while the program started.
    }
  }
}
