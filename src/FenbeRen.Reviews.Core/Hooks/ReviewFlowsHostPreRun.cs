/*
 * Registers the four review node types with the flow engine's registry at host startup, each under
 * the kind computed by Utils.MapFunTypeToFunKind. This has to run before a definition naming these
 * kinds is uploaded or executed.
 */
using Itminus.FunFlows.Abstractions;
using FenbeRen.Reviews.Core.Funs;

namespace FenbeRen.Reviews.Core.Hooks;

/// <summary>
/// 宿主启动时，向流程引擎注册审批流的节点类型
/// </summary>
public class ReviewFlowsHostPreRun : IHostPreRun
{
    private readonly FunRegistry _registry;

    public ReviewFlowsHostPreRun(FunRegistry registry)
    {
        _registry = registry;
    }

    public Task RunAsync()
    {
        foreach (var funType in new[] { typeof(ReviewFun), typeof(RouterFun), typeof(ApprovementFun), typeof(RejectionFun) })
        {
            // Definitions refer to nodes by this computed kind, so the FunKind strings in a
            // definition must match it.
            _registry.Register(Utils.MapFunTypeToFunKind(funType), funType);
        }
        return Task.CompletedTask;
    }
}
