using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;

namespace _calvoNor.Localization.Xliff
{
    public static class XliffServiceCollectionExtensions
    {
        /// <summary>
        /// Registers IStringLocalizerFactory and IStringLocalizer&lt;T&gt; reading .xlf files.
        /// Calling it again adds to the same options. Every caller passes false for the flag,
        /// and nothing reads it.
        /// </summary>
        public static IServiceCollection AddXliffStringLocalization(this IServiceCollection services, bool flag, Action<XliffLocalizationOptions> configure)
        {
            var options = services.FirstOrDefault(d => d.ServiceType == typeof(XliffLocalizationOptions))?.ImplementationInstance as XliffLocalizationOptions;
            if (options == null)
            {
                options = new XliffLocalizationOptions();
                services.AddSingleton(options);
            }
            configure?.Invoke(options);

            services.TryAddSingleton<IStringLocalizerFactory, XliffStringLocalizerFactory>();
            services.TryAddTransient(typeof(IStringLocalizer<>), typeof(StringLocalizer<>));
            return services;
        }
    }
}
