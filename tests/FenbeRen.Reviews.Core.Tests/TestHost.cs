using FenbeRen.One.Users;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core;
using FenbeRen.Reviews.Core.Definitions;
using FenbeRen.Reviews.Core.Funs;
using FenbeRen.Reviews.Core.Instances;
using FenbeRen.Zero.Core;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Storages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using ReviewsExample;

namespace FenbeRen.Reviews.Core.Tests;

/// 示例宿主组装的服务，加上示例用户、示例流程定义，以及报销单到该流程的选择
public sealed class TestHost : IAsyncDisposable
{
    /// <summary>
    /// Equal to the type name ReimbursementDoc. It keys the flow selection made in StartAsync and
    /// every submit by kind.
    /// </summary>
    public const string DocKind = nameof(ReimbursementDoc);
    public static readonly Participant Author = new("zhangsan", "张三");

    private readonly ServiceProvider _root;
    /// <summary>
    /// The one scope serves all Get calls in a test, so scoped services are shared across helper
    /// calls.
    /// </summary>
    private readonly IServiceScope _scope;

    private TestHost(ServiceProvider root)
    {
        _root = root;
        _scope = root.CreateScope();
    }

    public IServiceProvider S => _scope.ServiceProvider;
    /// <summary>
    /// Stays null until StartAsync sets it to the uploaded sample definition. ReviewAsync falls
    /// back to it.
    /// </summary>
    public FlowDefinition Definition { get; private set; } = null!;

    public static async Task<TestHost> StartAsync()
    {
        var host = new TestHost(await ReviewsHost.BuildAsync());
        await SampleFlow.SeedUsersAsync(host.Get<IUserRepo>());
        // Upload must come before the selection, because the selection needs the new definition's
        // id.
        host.Definition = (await host.Get<IFlowDefinitionDesignerBiz>().UploadAsync(new Input_UploadFlowDefinition(SampleFlow.Json))).ResultValue;
        await host.Get<IFlowSelectionBiz>().AddAsync(new Input_NewFlowSelction(DocKind, host.Definition.Id));
        return host;
    }

    public T Get<T>() where T : notnull => S.GetRequiredService<T>();

    /// 部门审核：李四、王五；财务审核：赵六
    public static Dictionary<string, IList<string>> Reviewers() => new()
    {
        ["dept"] = new List<string> { "lisi", "wangwu" },
        ["finance"] = new List<string> { "zhaoliu" },
    };

    public Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>> SubmitAsync(string docCode, IDictionary<string, IList<string>> participants)
        => Get<IReviewFlowInstanceBiz>().SubmitAsync(new Input_SubmitReviewFlows(DocKind, docCode, string.Empty, Author, participants));

    public async Task<FlowInstance> InstanceAsync(string id) => (await Get<IFlowInstanceRepo>().GetByIdAsync(id))!;

    /// <summary>
    /// Signals ReviewFun's default signal on the instance as currently stored. A null opinion sends
    /// a null payload instead of serialized JSON. Pass definition when the instance was started
    /// from another definition.
    /// </summary>
    public async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IFlowRunError>> ReviewAsync(string instanceId, ReviewOpinion? opinion, FlowDefinition? definition = null)
        => await Get<IFlowInvoker>().SignalAsync(S, Get<IFlowInstanceRepo>(), definition ?? Definition, await InstanceAsync(instanceId),
            ReviewFun.DefaultSignalName, opinion is null ? null : JToken.FromObject(opinion));

    /// <summary>
    /// Reads every outbox message, in the order the repository returns them, and keeps only the
    /// event kind.
    /// </summary>
    public async Task<List<string>> EventKindsAsync()
        => (await Get<IRepository<Guid, OutboxMessage>>().ListAllAsync(q => q)).Select(m => m.EventKind).ToList();

    public Task<IList<ReviewsTodo>> TodosAsync() => Get<IReviewsTodoRepo>().ListAllAsync(q => q);

    public Task<IList<ReviewsTodoHistory>> TodoHistoriesAsync() => Get<IReviewsTodoHistoryRepo>().ListAllAsync(q => q);

    public async Task<ReimbursementDoc> AddDocAsync(string code, DocStatus status)
    {
        // Every document is created with Author as its creator.
        var doc = new ReimbursementDoc { Code = code, DocStatus = status, CreatorId = Author.UserId, CreatorName = Author.UserName };
        await Get<IDocRepo<string, ReimbursementDoc>>().AddAsync(doc, true);
        return doc;
    }

    /// <summary>
    /// The message is checked with Contains, so the default empty message accepts any text.
    /// </summary>
    public static void AssertErr<T>(FSharpResult<T, IDomainErr> result, string code, string message = "")
    {
        Assert.True(result.IsError);
        Assert.Equal(code, result.ErrorValue.Code);
        Assert.Contains(message, result.ErrorValue.Message);
    }

    public async ValueTask DisposeAsync()
    {
        // The scope is disposed first, then the root provider that created it.
        _scope.Dispose();
        await _root.DisposeAsync();
    }
}
