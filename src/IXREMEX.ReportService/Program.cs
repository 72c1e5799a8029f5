/*
 * Entry point that runs the Windows service under the service control manager or, when launched
 * from a console, starts and stops it by hand so it can run without being installed.
 */
using System;
using System.ServiceProcess;
using System.Reflection;
using System.Threading;

namespace IXREMEX.ReportService
{
  static class Program
  {
    private static void Main()
    {
      var servicesToRun = new ServiceBase[] { new ReportWinService() };
      if (Environment.UserInteractive)
      {
        RunInteractive(servicesToRun);
      }
      else
      {
        ServiceBase.Run(servicesToRun);
      }
    }

    private static void RunInteractive(ServiceBase[] servicesToRun)
    {
      Console.WriteLine("Services running in interactive mode.");
      Console.WriteLine();

      // OnStart and OnStop are protected on ServiceBase, so reflection is how they are called from
      // outside; any exception they throw arrives wrapped in a TargetInvocationException.
      var onStartMethod = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
      foreach (var service in servicesToRun)
      {
        Console.Write("Starting {0}...", service.ServiceName);
        // Passes an empty argument array, because OnStart takes a string array.
        onStartMethod.Invoke(service, new object[] { new string[] { } });
        Console.Write("Started");
      }

      Console.WriteLine();
      Console.WriteLine();
      Console.WriteLine("Press any key to stop the services and end the process...");
      // The services keep running until a key is pressed.
      Console.ReadKey();
      Console.WriteLine();

      var onStopMethod = typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
      foreach (var service in servicesToRun)
      {
        Console.Write("Stopping {0}...", service.ServiceName);
        onStopMethod.Invoke(service, null);
        Console.WriteLine("Stopped");
      }

      Console.WriteLine("All services stopped.");
      Thread.Sleep(1000);
    }
  }
}
