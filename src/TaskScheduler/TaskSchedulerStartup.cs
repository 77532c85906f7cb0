using Quartz;

namespace Allabex.AdministrationService.TaskScheduler
{
    public static class TaskSchedulerStartup
    {
        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<QuartzOptions>(configuration.GetSection("Quartz"));
            services.AddQuartz();
            // Stopping the host lets running jobs finish instead of cutting them off.
            services.AddQuartzHostedService(options => options.WaitForJobsToComplete = true);
        }
    }
}
