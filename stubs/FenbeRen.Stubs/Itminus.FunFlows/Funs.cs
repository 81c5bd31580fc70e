// 替身：Itminus.FunFlows 流程引擎的节点（NuGet 未提供），为本项目编写，只含本项目调用的成员。
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Newtonsoft.Json.Linq;

namespace Itminus.FunFlows.Funs;

public interface IFun
{
    string GetIdentifier();
    string GetDisplayName();
}

public record FunExecutionContext(FlowDefinition Definition, FlowInstance Instance, JToken? SignalValue);

/// 节点执行的结果：Apply 将其作用于实例，并给出接下来要执行的节点
public interface IFunResult
{
    IEnumerable<FunDescriptor> Apply(FlowDefinition definition, FlowInstance instance, FunDescriptor current);
}

/// 挂起：在当前节点下记录一个等待该信号的阻塞（保留其描述符，动态节点亦然）
public record SuspendResult(string SignalName) : IFunResult
{
    public IEnumerable<FunDescriptor> Apply(FlowDefinition definition, FlowInstance instance, FunDescriptor current)
    {
        instance.Blockings[current.FunIdentifier] = new FlowBlocking(SignalName, current);
        return [];
    }
}

/// 继续：执行从当前节点以该条件出发的转移的目标；没有则本分支结束
public record NextResult(string Condition) : IFunResult
{
    public IEnumerable<FunDescriptor> Apply(FlowDefinition definition, FlowInstance instance, FunDescriptor current)
        => definition.Trans.Where(t => t.SourceId == current.FunIdentifier && t.Condition == Condition)
            .Select(t => definition.FindFun(t.TargetId)).ToList();
}

/// 跳转到流程定义中的节点
public record GotoResult(string FunId) : IFunResult
{
    public IEnumerable<FunDescriptor> Apply(FlowDefinition definition, FlowInstance instance, FunDescriptor current)
        => [definition.FindFun(FunId)];
}

/// 跳转到给定的描述符（不必在流程定义中）
public record GotoDescriptorResult(FunDescriptor Descriptor, bool Normal) : IFunResult
{
    public IEnumerable<FunDescriptor> Apply(FlowDefinition definition, FlowInstance instance, FunDescriptor current)
        => [Descriptor];
}

public abstract class FunBase : IFun
{
    public string Identifier { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;

    public string GetIdentifier() => Identifier;
    public string GetDisplayName() => DisplayName;

    public virtual Task SetUpAsync(FunExecutionContext context) => Task.CompletedTask;
    public abstract Task<IFunResult> ExecuteAsync(FunExecutionContext context);
    public virtual Task<IFunResult> ResumeAsync(FunExecutionContext context) => ExecuteAsync(context);

    protected IFunResult Suspend(FunExecutionContext context, string signalName, bool persist = true) => new SuspendResult(signalName);
    protected IFunResult Next(FunExecutionContext context, string condition) => new NextResult(condition);
    protected IFunResult Goto(FunExecutionContext context, string funId) => new GotoResult(funId);
    protected IFunResult Goto(FunExecutionContext context, FunDescriptor descriptor, bool normal) => new GotoDescriptorResult(descriptor, normal);
}
