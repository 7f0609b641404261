/*
 * Registers the Aliyun SMS service and its options from the AliyunSmsOptions configuration
 * section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DRALAVAN.Lib.Sms.Aliyun
{
    public static class DependencyInjectionExtension
    {
        public static IServiceCollection AddAliyunSmsService(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddOptions();
            // Binds the section for IOptions<AliyunSmsOptions>, which AliyunSmsService reads.
            services.Configure<AliyunSmsOptions>(configuration.GetSection("AliyunSmsOptions"));

            AliyunSmsOptions configOption = GetAliyunSmsOptions(configuration);
            // Also registers a plain options instance, which is empty when the section is absent;
            // TryAdd keeps any earlier AliyunSmsOptions registration.
            services.TryAddSingleton(configOption);

            // Scoped, so each scope gets its own service instance.
            services.AddScoped<DRALAVAN.Lib.Sms.Abstraction.IAsyncSmsService, AliyunSmsService>();

            return services;
        }

        private static AliyunSmsOptions GetAliyunSmsOptions(IConfiguration configuration)
        {
            var options = configuration.GetSection("AliyunSmsOptions").Get<AliyunSmsOptions>();
            return options ?? new AliyunSmsOptions();
        }
    }
}
