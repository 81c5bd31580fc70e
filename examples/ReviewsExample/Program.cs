// 示例：一张报销单从上传流程定义到审批通过的全过程
using FenbeRen.One.Users;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core;
using FenbeRen.Reviews.Core.Definitions;
using FenbeRen.Reviews.Core.Funs;
using FenbeRen.Reviews.Core.Instances;
using FenbeRen.Zero.Core;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Storages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using ReviewsExample;

// Builds the container and runs its startup hooks before any service is used, so the review node
// kinds are registered before the definition upload below.
using var sp = await ReviewsHost.BuildAsync();
// Scoped services such as ReimbursementDocBiz are resolved from this scope, and every later lookup
// goes through it.
using var scope = sp.CreateScope();
var s = scope.ServiceProvider;
var instances = s.GetRequiredService<IFlowInstanceRepo>();
var flowBiz = s.GetRequiredService<IReviewFlowInstanceBiz>();
var outbox = s.GetRequiredService<IRepository<Guid, OutboxMessage>>();
// Counts the outbox messages already printed, so each ReportAsync call prints only the messages
// added since the previous call.
var shownMessages = 0;

await SampleFlow.SeedUsersAsync(s.GetRequiredService<IUserRepo>());

var upload = await s.GetRequiredService<IFlowDefinitionDesignerBiz>().UploadAsync(new Input_UploadFlowDefinition(SampleFlow.Json));
Show("上传流程定义", upload);
var definition = upload.ResultValue;
// Keys the selection by the document type name, the same key the host uses when it registers
// ReimbursementApprovementHandler, so committing a reimbursement document picks this definition.
Show("配置流程选择", await s.GetRequiredService<IFlowSelectionBiz>().AddAsync(new Input_NewFlowSelction(nameof(ReimbursementDoc), definition.Id)));

var doc = new ReimbursementDoc { Code = "BX-0001", CreatorId = "zhangsan", CreatorName = "张三" };
await s.GetRequiredService<IDocRepo<string, ReimbursementDoc>>().AddAsync(doc, true);
// Committing starts a flow instance, which is later fetched by the document code.
Show("提交报销单", await s.GetRequiredService<ReimbursementDocBiz>().CommitAsync(doc.Code));
await ReportAsync();

// Runs one round for each review node, dept then finance: wangwu holds no role and lisi holds the
// manager role that dept lists, so both are checked before lisi is chosen; zhaoliu is the only
// candidate for finance.
foreach (var (candidates, reviewer, reviewerName) in new[] { (new[] { "wangwu", "lisi" }, "lisi", "李四"), (new[] { "zhaoliu" }, "zhaoliu", "赵六") })
{
    // Reloaded each round because the previous round's signal moved the instance to its next node.
    var instance = (await instances.GetByIdAsync(doc.Code))!;
    foreach (var candidate in candidates)
    {
        Show($"检查候选人{candidate}的角色", await flowBiz.ValidateInputParticipantRolesAsync(instance, new List<string> { candidate }));
    }
    Show($"选定审批人{reviewer}", await flowBiz.ChooseCandicates(new Input_ChooseReviewParticipants(definition.Id, instance.Id, new List<string> { reviewer })));
    await ReportAsync();

    var pass = new ReviewOpinion.Pass { ReviewerId = reviewer, ReviewerName = reviewerName, ReviewedAt = DateTimeOffset.Now, Comment = "同意" };
    // The pass opinion is sent as JSON under the review node's default signal name, and the
    // returned invocation records list the nodes that ran as a result.
    Show($"{reviewerName}审核通过", await s.GetRequiredService<IFlowInvoker>()
        .SignalAsync(s, instances, definition, instance, ReviewFun.DefaultSignalName, JToken.FromObject(pass)));
    await ReportAsync();
}

// Renders the definition as a DOT graph together with the final state of the instance.
Console.WriteLine(s.GetRequiredService<IFlowDotGraphRender>().ToDot(definition, (await instances.GetByIdAsync(doc.Code))!));

void Show<T, E>(string step, FSharpResult<T, E> result)
{
    Console.WriteLine($"== {step}: {(result.IsOk ? "成功" : $"失败 {result.ErrorValue}")}");
    // Node records are printed only for successful results whose value is a sequence of invocation
    // records; any other value prints just the status line.
    if (result.IsOk && result.ResultValue is IEnumerable<FlowInvocationRecord> records)
    {
        foreach (var record in records) Console.WriteLine($"   执行节点 {record.FunId} -> {record.Result}");
    }
}

async Task ReportAsync()
{
    foreach (var t in await s.GetRequiredService<IReviewsTodoRepo>().ListAllAsync(q => q))
        Console.WriteLine($"   待办 #{t.Id}: {t.OwnerName} @ {t.FunId} ({t.EventKind})");
    foreach (var h in await s.GetRequiredService<IReviewsTodoHistoryRepo>().ListAllAsync(q => q))
        Console.WriteLine($"   已办 #{h.Id}: {h.OwnerName} @ {h.FunId} ({h.EventKind})");
    var messages = await outbox.ListAllAsync(q => q);
    foreach (var m in messages.Skip(shownMessages))
        Console.WriteLine($"   消息 {m.EventKind}: {m.Data.ToString(Newtonsoft.Json.Formatting.None)}");
    shownMessages = messages.Count;
    var instance = (await instances.GetByIdAsync(doc.Code))!;
    foreach (var item in instance.GetHistories())
        Console.WriteLine($"   审核历史: {item.FunId} {item.Opinion.Kind} {item.Opinion.ReviewerName}: {item.Opinion.Comment}");
    // The conclusion is read only once the instance is Completed; otherwise the text "无" is shown.
    var conclusion = instance.ExecutionStatus == FlowStatus.Completed ? instance.GetConclusion()?.ToString() : "无";
    Console.WriteLine($"   实例状态: {instance.ExecutionStatus}，审核结论: {conclusion}，单据状态: {doc.DocStatus}");
}
