// 替身：FenbeRen.Zero.Core 的宿主启动钩子（NuGet 未提供），为本项目编写。
using Microsoft.Extensions.DependencyInjection;

namespace FenbeRen.Zero.Core;

/// 宿主启动时运行一次的钩子
public interface IHostPreRun
{
    Task RunAsync();
}

public static class HostPreRunExtensions
{
    public static IServiceCollection AddHostPreRun<T>(this IServiceCollection services) where T : class, IHostPreRun
        => services.AddSingleton<IHostPreRun, T>();

    public static async Task RunHostPreRunsAsync(this IServiceProvider sp)
    {
        foreach (var preRun in sp.GetServices<IHostPreRun>())
        {
            await preRun.RunAsync();
        }
    }
}
