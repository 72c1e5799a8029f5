/*
 * Runs the program under Topshelf as a local-system service whose start and stop events call a
 * WindowsService instance.
 */
using Topshelf;

namespace IXREMEX.MachineLearning.Core.WindowsService
{
	static class ConfigureService
	{
		internal static void Configure()
		{
			HostFactory.Run(configure =>
			{
				configure.Service<WindowsService>(service =>
				{
					service.ConstructUsing(s => new WindowsService());
					service.WhenStarted(s => s.Start());
					service.WhenStopped(s => s.Stop());
				});
				configure.RunAsLocalSystem();
				configure.SetServiceName("Machine learning Windows application.");
				configure.SetDisplayName("Machine learning Windows application.");
			});
		}
	}
}
