/*
 * Provides one lazily built Castle Windsor container, configured from the XML file named below,
 * with a collection resolver so components can receive collections of registered services, even
 * empty ones.
 */
using System;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Castle.Windsor.Configuration;
using Castle.Windsor.Configuration.Interpreters;
using IXREMEX.MachineLearning.Core.WindowsService;

namespace IXREMEX.MachineLearning.Core
{
	internal sealed class Container : WindsorContainer
	{
		/// <summary>
		/// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first reads of Instance
		/// get the same container.
		/// </summary>
		private static readonly Lazy<Container> _instance = new Lazy<Container>(() => new Container(new XmlInterpreter("IXREMEX.MachineLearning.Core.Container.config")));

		private Container(IConfigurationInterpreter interpreter)
			: base(interpreter)
		{
			Kernel.Resolver.AddSubResolver(new global::Castle.MicroKernel.Resolvers.SpecializedResolvers.CollectionResolver(this.Kernel, allowEmptyCollections: true));
		}

		public static Container Instance
		{
			get
			{
				return _instance.Value;
			}
		}
	}
}
