/*
 * Holds one process-wide Windsor container built from an XML configuration. On construction it
 * points AutoMapper's static mapper at every Profile the container can resolve.
 */
using System;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Castle.Windsor.Configuration;
using Castle.Windsor.Configuration.Interpreters;
using AutoMapper;

namespace IXREMEX.ManagementService
{
    class Container : WindsorContainer
    {
        /// <summary>
        /// Lazy's default thread-safe mode means concurrent first callers still get a single
        /// container.
        /// </summary>
        private static readonly Lazy<Container> _instance = new Lazy<Container>(() =>
        {
            return new Container(new XmlInterpreter("IXREMEX.ManagementService.Container.config"));
        });

        public static Container Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        public Container(IConfigurationInterpreter interpreter) : base(interpreter)
        {
            ConfigureAutoMapper();
        }

        private void ConfigureAutoMapper()
        {
            var profiles = ResolveAll<Profile>();
            // Reset clears any earlier static mapper configuration before Initialize replaces it
            // with the resolved profiles.
            Mapper.Reset();
            Mapper.Initialize(cfg =>
            {
                foreach (var profile in profiles)
                {
                    cfg.AddProfile(profile);
                }
            });
        }
    }
}
