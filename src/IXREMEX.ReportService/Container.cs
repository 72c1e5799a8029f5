/*
 * Holds one lazily built Windsor container, configured from an XML config resource, from which the
 * rest of the service resolves its components; building it also resets AutoMapper's static
 * configuration from the container's Profile components.
 */
using System;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;
using Castle.Windsor.Configuration;
using Castle.Windsor.Configuration.Interpreters;
using AutoMapper;

namespace IXREMEX.ReportService
{
  internal sealed class Container : WindsorContainer
  {
    #region fields
    private static readonly Lazy<Container> _instance =
      new Lazy<Container>(() => new Container(new XmlInterpreter("IXREMEX.ReportService.Container.config")));
    #endregion

    #region properties
    public static Container Instance
    {
      get { return _instance.Value; }
    }
    #endregion

    #region constructors
    private Container(IConfigurationInterpreter interpreter)
      : base(interpreter)
    {
      // With empty collections allowed, array and list dependencies resolve to every registered
      // component of that type, or to an empty collection instead of failing.
      Kernel.Resolver.AddSubResolver(new CollectionResolver(Kernel, true));
      ConfigureAutoMapper();
    }
    #endregion

    #region private methods
    private void ConfigureAutoMapper()
    {
      var profiles = ResolveAll<Profile>();
      // Reset clears any earlier static mapping setup so only these profiles apply.
      Mapper.Reset();
      Mapper.Initialize(cfg =>
      {
        foreach (var profile in profiles)
          cfg.AddProfile(profile);
      });
    }
    #endregion
  }
}
