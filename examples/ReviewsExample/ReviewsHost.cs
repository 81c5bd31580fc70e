using FenbeRen.One.Users;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core;
using FenbeRen.Reviews.Core.Funs;
using FenbeRen.Zero.Core;
using Itminus.FunFlows;
using Microsoft.Extensions.DependencyInjection;

namespace ReviewsExample;

/// <summary>
/// 宿主：像应用那样组装审批流模块及其依赖，并运行启动钩子
/// </summary>
public static class ReviewsHost
{
    public static async Task<ServiceProvider> BuildAsync()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddLocalization();
        // Handlers are scanned from the assembly that contains ReviewFun.
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(ReviewFun).Assembly));

        // 应用的其它模块（stubs/ 中的替身）
        services.AddFunFlows();
        services.AddSingleton<IUserRepo, MemoryUserRepo>();
        services.AddOutboxCore().AddDocApprovementHandler();

        // 审批流模块的仓储
        services.AddSingleton<IFlowSelectionRepo, MemoryFlowSelectionRepo>();
        services.AddSingleton<IReviewsTodoRepo, MemoryReviewsTodoRepo>();
        services.AddSingleton<IReviewsTodoHistoryRepo, MemoryReviewsTodoHistoryRepo>();

        // 单据：报销单
        services.AddSingleton<IDocRepo<string, ReimbursementDoc>, MemoryReimbursementDocRepo>();
        services.AddScoped<ReimbursementDocBiz>();

        services.AddReviewsCore(b => b.AddDocApprovementHandler<ReimbursementApprovementHandler>(nameof(ReimbursementDoc)));

        var sp = services.BuildServiceProvider();
        // Hooks such as ReviewFlowsHostPreRun run here, once, before the provider is handed out.
        await sp.RunHostPreRunsAsync();
        return sp;
    }
}

public class MemoryFlowSelectionRepo : MemoryRepository<int, FlowSelection>, IFlowSelectionRepo
{
    public MemoryFlowSelectionRepo() : base(s => s.Id) { }

    /// <summary>
    /// Filters all selections by Code and returns the first match in list order, or null when none
    /// matches.
    /// </summary>
    public async Task<FlowSelection?> FindByCodeAsync(string code) => (await ListAllAsync(q => q.Where(s => s.Code == code))).FirstOrDefault();
}

public class MemoryReviewsTodoRepo : MemoryRepository<int, ReviewsTodo>, IReviewsTodoRepo
{
    public MemoryReviewsTodoRepo() : base(t => t.Id) { }
}

public class MemoryReviewsTodoHistoryRepo : MemoryRepository<int, ReviewsTodoHistory>, IReviewsTodoHistoryRepo
{
    public MemoryReviewsTodoHistoryRepo() : base(h => h.Id) { }
}
