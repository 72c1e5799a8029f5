// Stand-in for Topshelf (not served here), written for IXREMEX from its callers:
// a console host that constructs the service, starts it, waits for Ctrl+C or SIGTERM, then stops it.
using System;
using System.Reflection;
using System.Threading;

namespace Topshelf
{
	public enum TopshelfExitCode
	{
		Ok = 0,
		ServiceControlRequestFailed = 1,
		ServiceNotConfigured = 2,
		StartServiceFailed = 3,
		StopServiceFailed = 4,
	}

	/// <summary>What the host knows about the service; handed to the service factory.</summary>
	public class HostSettings
	{
		public string ServiceName { get; internal set; }

		public string DisplayName { get; internal set; }
	}

	public class ServiceConfigurator<T> where T : class
	{
		internal Func<HostSettings, T> Factory { get; private set; }

		internal Action<T> Start { get; private set; }

		internal Action<T> Stop { get; private set; }

		public void ConstructUsing(Func<HostSettings, T> factory)
		{
			Factory = factory ?? throw new ArgumentNullException(nameof(factory));
		}

		public void WhenStarted(Action<T> start)
		{
			Start = start ?? throw new ArgumentNullException(nameof(start));
		}

		public void WhenStopped(Action<T> stop)
		{
			Stop = stop ?? throw new ArgumentNullException(nameof(stop));
		}
	}

	public class HostConfigurator
	{
		internal HostSettings Settings { get; } = new HostSettings();

		/// <summary>Builds the service, runs its start action, and later its stop action.</summary>
		internal Func<HostSettings, ServiceRunner> Runner { get; private set; }

		public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
		{
			var service = new ServiceConfigurator<T>();
			configure(service);
			Runner = settings =>
			{
				if (service.Factory == null)
				{
					throw new InvalidOperationException("The service has no ConstructUsing.");
				}
				var instance = service.Factory(settings) ?? throw new InvalidOperationException("ConstructUsing returned null.");
				return new ServiceRunner(
					() => service.Start?.Invoke(instance),
					() => service.Stop?.Invoke(instance));
			};
		}

		/// <summary>Kept for the callers; a console host runs as the user who started it.</summary>
		public void RunAsLocalSystem()
		{
		}

		public void SetServiceName(string name)
		{
			Settings.ServiceName = name;
		}

		public void SetDisplayName(string name)
		{
			Settings.DisplayName = name;
		}
	}

	internal sealed class ServiceRunner
	{
		public ServiceRunner(Action start, Action stop)
		{
			Start = start;
			Stop = stop;
		}

		public Action Start { get; }

		public Action Stop { get; }
	}

	public static class HostFactory
	{
		/// <summary>
		/// Runs the configured service in the console until Ctrl+C (SIGINT) or SIGTERM. The end of standard input
		/// is not a stop signal, so the host also runs detached (nohup, &lt; /dev/null).
		/// </summary>
		public static TopshelfExitCode Run(Action<HostConfigurator> configure)
		{
			if (configure == null)
			{
				throw new ArgumentNullException(nameof(configure));
			}
			var configurator = new HostConfigurator();
			configure(configurator);
			var settings = configurator.Settings;
			if (string.IsNullOrEmpty(settings.ServiceName))
			{
				settings.ServiceName = Assembly.GetEntryAssembly()?.GetName().Name ?? "service";
			}
			if (string.IsNullOrEmpty(settings.DisplayName))
			{
				settings.DisplayName = settings.ServiceName;
			}
			if (configurator.Runner == null)
			{
				Console.Error.WriteLine("Topshelf: no service configured.");
				return TopshelfExitCode.ServiceNotConfigured;
			}
			return new ConsoleHost(settings, configurator.Runner).Run();
		}
	}

	internal sealed class ConsoleHost
	{
		private const int ExitWaitMs = 30000;

		private readonly HostSettings _settings;
		private readonly Func<HostSettings, ServiceRunner> _build;
		private readonly ManualResetEventSlim _stopRequested = new ManualResetEventSlim(false);
		private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim(false);

		public ConsoleHost(HostSettings settings, Func<HostSettings, ServiceRunner> build)
		{
			_settings = settings;
			_build = build;
		}

		public TopshelfExitCode Run()
		{
			ServiceRunner runner;
			try
			{
				runner = _build(_settings);
				runner.Start();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Topshelf: service '" + _settings.ServiceName + "' failed to start: " + ex);
				return TopshelfExitCode.StartServiceFailed;
			}

			ConsoleCancelEventHandler onCancel = (sender, e) =>
			{
				e.Cancel = true;
				RequestStop("Ctrl+C");
			};
			EventHandler onExit = (sender, e) =>
			{
				// The process is going down by other means: stop the service before it does.
				RequestStop("process exit");
				_stopped.Wait(ExitWaitMs);
			};
			Console.CancelKeyPress += onCancel;
			AppDomain.CurrentDomain.ProcessExit += onExit;
			var sigterm = UnixTermSignal.TryListen(() => RequestStop("SIGTERM"));

			Console.WriteLine("Service '" + _settings.ServiceName + "' is running. Press Ctrl+C (or send SIGTERM) to stop.");
			var code = TopshelfExitCode.Ok;
			try
			{
				_stopRequested.Wait();
				Console.WriteLine("Stopping service '" + _settings.ServiceName + "'...");
				try
				{
					runner.Stop();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("Topshelf: service '" + _settings.ServiceName + "' failed to stop: " + ex);
					code = TopshelfExitCode.StopServiceFailed;
				}
				Console.WriteLine("Service '" + _settings.ServiceName + "' stopped.");
			}
			finally
			{
				sigterm?.Dispose();
				Console.CancelKeyPress -= onCancel;
				_stopped.Set();
				AppDomain.CurrentDomain.ProcessExit -= onExit;
			}
			return code;
		}

		private void RequestStop(string reason)
		{
			if (!_stopRequested.IsSet)
			{
				Console.WriteLine("Topshelf: " + reason + " received.");
				_stopRequested.Set();
			}
		}
	}

	/// <summary>
	/// Waits for SIGTERM through Mono.Unix.UnixSignal when running on Mono under Unix. Mono.Posix is loaded from
	/// the runtime's global assembly cache by its strong name, so nothing needs referencing at build time; where it
	/// is missing (e.g. on Windows) only Ctrl+C and process exit stop the host.
	/// </summary>
	internal sealed class UnixTermSignal : IDisposable
	{
		private const string MonoPosix = "Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

		private readonly IDisposable _signal;
		private readonly Thread _thread;
		private volatile bool _disposed;

		private UnixTermSignal(IDisposable signal, MethodInfo waitOne, Action onSignal)
		{
			_signal = signal;
			_thread = new Thread(() =>
			{
				while (!_disposed)
				{
					bool fired;
					try
					{
						fired = (bool)waitOne.Invoke(_signal, new object[] { 500, false });
					}
					catch (Exception)
					{
						return;
					}
					if (fired && !_disposed)
					{
						onSignal();
						return;
					}
				}
			}) { IsBackground = true, Name = "Topshelf SIGTERM" };
			_thread.Start();
		}

		public static UnixTermSignal TryListen(Action onSignal)
		{
			if (Environment.OSVersion.Platform != PlatformID.Unix || Type.GetType("Mono.Runtime") == null)
			{
				return null;
			}
			try
			{
				var assembly = Assembly.Load(MonoPosix);
				var signum = assembly.GetType("Mono.Unix.Native.Signum", true);
				var signalType = assembly.GetType("Mono.Unix.UnixSignal", true);
				var signal = (IDisposable)Activator.CreateInstance(signalType, Enum.Parse(signum, "SIGTERM"));
				var waitOne = signalType.GetMethod("WaitOne", new[] { typeof(int), typeof(bool) });
				if (waitOne == null)
				{
					signal.Dispose();
					return null;
				}
				return new UnixTermSignal(signal, waitOne, onSignal);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Topshelf: SIGTERM will not stop the service cleanly (" + ex.Message + ").");
				return null;
			}
		}

		public void Dispose()
		{
			_disposed = true;
			_thread.Join(1000);
			_signal.Dispose();
		}
	}
}
