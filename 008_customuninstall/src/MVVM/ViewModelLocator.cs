/*
 * Constructing a locator registers MainViewModel as a singleton and hands the built provider to
 * Ioc.Default, which is the shared state MainWinVM reads from. MainWinVM therefore depends on a
 * locator having been constructed first.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace custom_uninstall.MVVM
{
    class ViewModelLocator
    {
        public static bool IsInit { get; private set; }
        public ViewModelLocator()
        {
            // IsInit is static, so only the first locator configures the container; Ioc.Default
            // rejects a second configuration.
            if (IsInit)
            {
                return;
            }
            ConfigureServices();
        }
        private IServiceProvider ConfigureServices()
        {
            ServiceCollection services = new();
            services.AddSingleton<MainViewModel>();
            ServiceProvider serviceProvider = services.BuildServiceProvider();
            Ioc.Default.ConfigureServices(serviceProvider);
            IsInit = true;
            return serviceProvider;
        }
        public static MainViewModel MainWinVM => Ioc.Default.GetService<MainViewModel>();
    }
}
