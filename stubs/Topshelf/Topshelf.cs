// Stand-in for Topshelf, written for IXREMEX from its callers: a console host that constructs and starts
// the service, waits for Ctrl+C or SIGTERM (Mono.Posix, loaded at run time), then stops it.
using System;
using System.Reflection;
using System.Threading;

namespace Topshelf
{
	public class HostSettings
	{
	}

	public class ServiceConfigurator<T>
	{
		internal Func<HostSettings, T> Construct;
		internal Action<T> Start, Stop;

		public void ConstructUsing(Func<HostSettings, T> factory) => Construct = factory;

		public void WhenStarted(Action<T> start) => Start = start;

		public void WhenStopped(Action<T> stop) => Stop = stop;
	}

	public class HostConfigurator
	{
		internal Action Run;

		public void Service<T>(Action<ServiceConfigurator<T>> configure)
		{
			var service = new ServiceConfigurator<T>();
			configure(service);
			Run = () =>
			{
				var instance = service.Construct(new HostSettings());
				service.Start(instance);
				HostFactory.WaitForStop();
				service.Stop(instance);
			};
		}

		public void RunAsLocalSystem()
		{
		}

		public void SetServiceName(string name)
		{
		}

		public void SetDisplayName(string name)
		{
		}
	}

	public static class HostFactory
	{
		public static void Run(Action<HostConfigurator> configure)
		{
			var host = new HostConfigurator();
			configure(host);
			host.Run();
		}

		internal static void WaitForStop()
		{
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			try
			{
				var posix = Assembly.Load("Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
				var signal = (WaitHandle)Activator.CreateInstance(posix.GetType("Mono.Unix.UnixSignal"),
					Enum.Parse(posix.GetType("Mono.Unix.Native.Signum"), "SIGTERM"));
				new Thread(() =>
				{
					signal.WaitOne();
					stop.Set();
				}) { IsBackground = true }.Start();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Topshelf: SIGTERM does not stop the service (" + e.Message + ").");
			}
			stop.WaitOne();
		}
	}
}
