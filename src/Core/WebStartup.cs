/*
 * Builds a web host step by step: Autofac as service provider, JSON and command-line
 * configuration, Serilog, assembly-scanned Autofac modules, Windows or systemd service support,
 * controllers, Identity, and JWT authentication with a required login. Each class takes the
 * builder, services, container or app it changes through its primary constructor and applies the
 * change in one method.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Serilog;

namespace Allabex.AdministrationService.Core.WebStartup
{
    public static class HostBuilderCore
    {
        public static WebApplicationBuilder CreateBuilderCore(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Autofac builds the service provider, so ContainerBuilder registrations such as
            // module scanning can take effect.
            builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
            return builder;
        }
    }

    public class PathConfigInitializerCore(WebApplicationBuilder builder)
    {
        // A service starts in another working directory; the command line must still win over the file.
        public void Init(string[] args)
        {
            // The file is not optional, so a missing appsettings.json beside the executable makes
            // configuration loading throw.
            builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).AddCommandLine(args);
        }
    }

    public class HostBuilderLogger(IHostBuilder hostBuilder)
    {
        // The static logger outlives the host, so the entry logged after the host fails is still written.
        public void Init()
        {
            // UseSerilog later reconfigures this bootstrap logger from configuration, so
            // Log.Logger follows the final settings.
            Log.Logger = new LoggerConfiguration().CreateBootstrapLogger();
            hostBuilder.UseSerilog((context, logger) => logger.ReadFrom.Configuration(context.Configuration));
        }
    }

    public class ModuleRegistrationsCore(IConfiguration configuration, ContainerBuilder containerBuilder)
    {
        public void Init()
        {
            // Registers every Autofac module class in this assembly.
            containerBuilder.RegisterAssemblyModules(typeof(ModuleRegistrationsCore).Assembly);
        }
    }

    public class HostServiceInitializerCore(IServiceCollection services)
    {
        // Each does nothing unless the process was started as that kind of service.
        public void Init()
        {
            services.AddWindowsService();
            services.AddSystemd();
        }
    }

    public class ServiceProviderInitializerCore(IConfiguration configuration, IServiceCollection services)
    {
        public void ConfigureServices()
        {
            services.AddControllers();
        }
    }

    public class WebAppBuilder(WebApplication app, IConfiguration configuration)
    {
        public void Init()
        {
            // Authentication runs first so the user is known when authorization checks policies.
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();
        }
    }

    public class IdentityInitializer(IConfiguration configuration)
    {
        public void AddIdentity(IServiceCollection services)
        {
            // A missing Identity section leaves the IdentityOptions defaults.
            services.AddIdentityCore<IdentityUser>(configuration.GetSection("Identity").Bind);
        }
    }

    public class AuthInitializer(IConfiguration configuration)
    {
        // The JWT handler reads its settings from Authentication:Schemes:Bearer itself.
        public void AddAuthenticationAndAuthorization(IServiceCollection services)
        {
            services.AddAuthentication().AddJwtBearer();
            // Endpoints without an authorize or anonymous attribute still require an authenticated
            // user.
            services.AddAuthorizationBuilder().SetFallbackPolicy(new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());
        }
    }
}
