/*
 * Entry point that hands control to the service host configuration.
 */
using IXREMEX.MachineLearning.Core.WindowsService;

namespace IXREMEX.MachineLearning.Core
{
	class Program
	{
		static void Main(string[] args)
		{
			ConfigureService.Configure();
		}
	}
}
