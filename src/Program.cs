/*
 * Boots the administration web service by creating a host builder and passing it, its
 * configuration and its service collection to a fixed sequence of initializer objects, then
 * building the application and running it. All service and container registrations happen before
 * Build, and the built app goes to WebAppBuilder before Run. The method's return value becomes the
 * process exit code.
 */
using System;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Allabex.AdministrationService.Core.WebStartup;
using Microsoft.Extensions.Logging;
using Serilog;
using Allabex.AdministrationService.Configuration;
using Allabex.AdministrationService.TaskScheduler;

namespace administration_service
{
    public class Program
    {
        public static int Main(string[] args)
        {
            var builder = HostBuilderCore.CreateBuilderCore(args);
            var configuration = builder.Configuration;
            var pathConfigInitializerCore = new PathConfigInitializerCore(builder);
            pathConfigInitializerCore.Init(args);

            var hostBuilder = builder.Host;
            var hostBuilderLogger = new HostBuilderLogger(hostBuilder);
            hostBuilderLogger.Init();

            // The callback is only stored here; the host invokes it during Build, so the module
            // registrations read the same configuration instance captured above.
            builder.Host.ConfigureContainer<ContainerBuilder>(containerBuilder =>
            {
                var moduleRegistrationsCore = new ModuleRegistrationsCore(configuration, containerBuilder);
                moduleRegistrationsCore.Init();
            });

            var services = builder.Services;

            var hostServiceInitializerCore = new HostServiceInitializerCore(services);
            hostServiceInitializerCore.Init();

            var serviceProviderInitializerCore = new ServiceProviderInitializerCore(configuration, services);
            serviceProviderInitializerCore.ConfigureServices();

            ConfigurationStartup.ConfigureServices(services, configuration);
            TaskSchedulerStartup.ConfigureServices(services, configuration);

            var identityInitializer = new IdentityInitializer(configuration);
            identityInitializer.AddIdentity(services);

            var authInitializer = new AuthInitializer(configuration);
            authInitializer.AddAuthenticationAndAuthorization(services);

            // After Build the service collection can no longer change, so every registration above
            // must stay before this line.
            var app = builder.Build();

            var webAppBuilder = new WebAppBuilder(app,configuration);
            webAppBuilder.Init();

            // The null-conditional calls leave logger null when no ILoggerFactory is resolved, and
            // the later logging calls are then skipped.
            var logger = app.Services.GetService<ILoggerFactory>()?.CreateLogger<Program>();

            try
            {
                // The format uses a 12-hour clock, a one-letter AM/PM marker and the UTC offset in
                // hours.
                logger?.LogInformation($" *** Starting web host {DateTime.Now:dd.MM.yyyy hh:mm:ss t z} *** ");
                // Run blocks until the host shuts down; a normal stop returns 0, while an
                // exception escaping Run is logged and returns 1.
                app.Run();
                return 0;
            }
            catch (Exception ex)
            {
                logger?.LogCritical(ex, "Host terminated unexpectedly");
                return 1;
            }
            finally
            {
                // Runs on both the normal and the failure path, so Serilog output still buffered
                // is written before the process exits.
                Log.CloseAndFlush();
            }
        }
    }
}
