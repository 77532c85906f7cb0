/*
 * Registers the configuration as a singleton so services can receive it by injection.
 */
namespace Allabex.AdministrationService.Configuration
{
    public static class ConfigurationStartup
    {
        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton(configuration);
        }
    }
}
