// 替身：Itminus.FunFlows 流程引擎的流程实例与运行器（NuGet 未提供），为本项目编写，只含本项目调用的成员。
using Itminus.FunFlows.Abstractions;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Funs;
using Itminus.FunFlows.Storages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;

namespace Itminus.FunFlows.Flows;

public enum FlowStatus
{
    Running,
    Suspended,
    Completed,
}

/// 阻塞：节点等待的信号，及该节点的描述符
public record FlowBlocking(string SignalName, FunDescriptor? Descriptor);

public class FlowInstance
{
    public string Id { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string DefinitionId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Link { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
    public FlowStatus ExecutionStatus { get; set; }
    public IDictionary<string, JToken> AdditionalData { get; } = new Dictionary<string, JToken>();
    public IDictionary<string, IDictionary<string, JToken>> StepResults { get; } = new Dictionary<string, IDictionary<string, JToken>>();
    public IList<string> Pendings { get; } = new List<string>();
    public IDictionary<string, FlowBlocking> Blockings { get; } = new Dictionary<string, FlowBlocking>();

    public FlowInstance SetCode(string code)
    {
        Code = code;
        return this;
    }

    public void SetAdditionalData<T>(string key, JToken value) => AdditionalData[key] = value;

    public T? GetAdditionalData<T>(string key) => AdditionalData.TryGetValue(key, out var v) ? v.ToObject<T>() : default;

    public void SetStepResult(string funId, string key, JToken value)
    {
        if (!StepResults.TryGetValue(funId, out var results))
        {
            StepResults[funId] = results = new Dictionary<string, JToken>();
        }
        results[key] = value;
    }

    public JToken? GetStepResult(string funId, string key)
        => StepResults.TryGetValue(funId, out var results) && results.TryGetValue(key, out var v) ? v : null;
}

/// 一个节点的一次执行
public record FlowInvocationRecord(FlowInstance Instance, string FunId, IFunResult Result);

public interface IFlowRunError
{
    string Message { get; }
}

public record FlowRunError(string Message) : IFlowRunError
{
    public override string ToString() => Message;
}

public interface IFlowFactory
{
    Task<FlowInstance> CreateNewInstanceAsync(IFlowInstanceRepo repo, FlowDefinition definition, string instanceId, string? title, string? description);
}

public interface IFlowInvoker
{
    Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>> BeginAsync(IServiceProvider sp, string instanceId);

    Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>> SignalAsync(IServiceProvider sp, IFlowInstanceRepo repo,
        FlowDefinition definition, FlowInstance instance, string signal, JToken? value);
}

/// 新建实例（由调用方保存）
public class FlowFactory : IFlowFactory
{
    public Task<FlowInstance> CreateNewInstanceAsync(IFlowInstanceRepo repo, FlowDefinition definition, string instanceId, string? title, string? description)
        => Task.FromResult(new FlowInstance
        {
            Id = instanceId,
            DefinitionId = definition.Id,
            Title = title ?? string.Empty,
            Description = description ?? string.Empty,
            CreatedAt = DateTimeOffset.Now,
        });
}

/// 运行器：依次执行待办节点，直到没有待办；没有阻塞时实例完结。节点抛出的异常转为 IFlowRunError。
public class FlowInvoker : IFlowInvoker
{
    private readonly IFlowDefinitionRepo _definitions;
    private readonly IFlowInstanceRepo _instances;
    private readonly FunRegistry _registry;

    public FlowInvoker(IFlowDefinitionRepo definitions, IFlowInstanceRepo instances, FunRegistry registry)
    {
        _definitions = definitions;
        _instances = instances;
        _registry = registry;
    }

    public async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>> BeginAsync(IServiceProvider sp, string instanceId)
    {
        var instance = await _instances.GetByIdAsync(instanceId);
        var definition = instance is null ? null : await _definitions.GetByIdAsync(instance.DefinitionId);
        var first = definition?.Funs.FirstOrDefault();
        if (instance is null || definition is null || first is null)
        {
            return Error($"无法启动流程实例(InstanceId={instanceId})");
        }
        return await RunAsync(sp, _instances, definition, instance, first, false, null);
    }

    public async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>> SignalAsync(IServiceProvider sp, IFlowInstanceRepo repo,
        FlowDefinition definition, FlowInstance instance, string signal, JToken? value)
    {
        var (funId, blocking) = instance.Blockings.FirstOrDefault(b => b.Value.SignalName == signal);
        if (blocking?.Descriptor is null)
        {
            return Error($"流程实例未等待信号{signal}(InstanceId={instance.Id})");
        }
        instance.Blockings.Remove(funId);
        return await RunAsync(sp, repo, definition, instance, blocking.Descriptor, true, value);
    }

    private async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>> RunAsync(IServiceProvider sp, IFlowInstanceRepo repo,
        FlowDefinition definition, FlowInstance instance, FunDescriptor start, bool resume, JToken? signalValue)
    {
        var records = new List<FlowInvocationRecord>();
        var pendings = new Queue<FunDescriptor>();
        void Enqueue(FunDescriptor d)
        {
            pendings.Enqueue(d);
            instance.Pendings.Add(d.FunIdentifier);
        }
        Enqueue(start);
        try
        {
            while (pendings.TryDequeue(out var descriptor))
            {
                instance.Pendings.Remove(descriptor.FunIdentifier);
                var fun = CreateFun(sp, descriptor);
                var context = new FunExecutionContext(definition, instance, resume ? signalValue : null);
                await fun.SetUpAsync(context);
                var result = resume ? await fun.ResumeAsync(context) : await fun.ExecuteAsync(context);
                resume = false;
                records.Add(new FlowInvocationRecord(instance, descriptor.FunIdentifier, result));
                foreach (var next in result.Apply(definition, instance, descriptor))
                {
                    Enqueue(next);
                }
            }
        }
        catch (Exception ex)
        {
            return Error(ex.Message);
        }
        instance.ExecutionStatus = instance.Blockings.Count == 0 ? FlowStatus.Completed : FlowStatus.Suspended;
        await repo.AddInstanceAsync(instance);
        return FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>.NewOk(records);
    }

    private FunBase CreateFun(IServiceProvider sp, FunDescriptor descriptor)
    {
        var type = _registry.GetFunType(descriptor.FunKind);
        var fun = (FunBase)ActivatorUtilities.CreateInstance(sp, type);
        fun.Identifier = descriptor.FunIdentifier;
        fun.DisplayName = descriptor.DisplayName;
        foreach (var (name, value) in descriptor.Extras)
        {
            if (type.GetProperty(name) is { CanWrite: true } p)
            {
                p.SetValue(fun, value.ToObject(p.PropertyType));
            }
        }
        return fun;
    }

    private static FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError> Error(string message)
        => FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>.NewError(new FlowRunError(message));
}
