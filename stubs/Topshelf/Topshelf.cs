// Stand-in for Topshelf, written for IXREMEX from its callers: a console host that constructs and starts
// the service; Ctrl+C or SIGTERM (Mono.Posix, loaded at run time) stops it, also while it is starting,
// and the host returns once both have returned.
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
				var stopped = HostFactory.OnStop(() => service.Stop(instance));
				service.Start(instance);
				stopped.WaitOne();
			};
		}

		/// <summary>
		/// The run-as account, and the service and display names below, are ignored in this stub,
		/// unlike Topshelf, which uses them when it installs a Windows service.
		/// </summary>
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
		/// <summary>
		/// Returns no exit code here, unlike Topshelf.
		/// </summary>
		public static void Run(Action<HostConfigurator> configure)
		{
			var host = new HostConfigurator();
			configure(host);
			host.Run();
		}

		internal static WaitHandle OnStop(Action stopService)
		{
			var stop = new ManualResetEvent(false);
			var stopping = 0;
			Action onSignal = () =>
			{
				if (Interlocked.Exchange(ref stopping, 1) == 0)
				{
					stopService();
					stop.Set();
				}
			};
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				onSignal();
			};
			try
			{
				var posix = Assembly.Load("Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
				var signal = (WaitHandle)Activator.CreateInstance(posix.GetType("Mono.Unix.UnixSignal"),
					Enum.Parse(posix.GetType("Mono.Unix.Native.Signum"), "SIGTERM"));
				new Thread(() =>
				{
					signal.WaitOne();
					onSignal();
				}) { IsBackground = true }.Start();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Topshelf: SIGTERM does not stop the service (" + e.Message + ").");
			}
			return stop;
		}
	}
}
