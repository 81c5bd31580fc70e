using Microsoft.Extensions.Localization;
using static FenbeRen.Reviews.Core.Tests.TestHost;

namespace FenbeRen.Reviews.Core.Tests;

public class TodoTests
{
    private static Input_AddReviewsTodo Todo(string owner, string eventId, string definitionId = "reimbursement-v1", string instanceId = "BX-1")
        => new(definitionId, instanceId, "dept", owner, "请审核", "报销单", "/docs/BX-1", eventId, "手工", DateTimeOffset.Now, "备注");

    [Fact]
    public async Task TodosByHand_AreAddedProcessedAndRemoved()
    {
        await using var h = await StartAsync();
        await h.SubmitAsync("BX-1", new Dictionary<string, IList<string>> { ["dept"] = ["lisi"] });
        var biz = h.Get<IReviewsTodoBiz>();

        var todo = (await biz.AddTodoAsync(Todo("zhaoliu", "evt-1"))).ResultValue;
        // Owner name and instance author come from the stored user and instance, not from the
        // input.
        Assert.Equal(("赵六", "zhangsan", "BX-1", "请审核"), (todo.OwnerName, todo.FlowInstanceAuthorId, todo.FlowInstanceCode, todo.Title));
        Assert.Contains(todo, await h.TodosAsync());

        var history = (await biz.ProcessAsync(new Input_ProcessReviewsTodo(todo.Id, "赵六已阅"))).ResultValue;
        Assert.Equal((true, "赵六已阅", "evt-1"), (history.IsProcessed, history.Processing, history.EventId));
        Assert.DoesNotContain(todo, await h.TodosAsync());

        await biz.AddTodoAsync(Todo("wangwu", "evt-2"));
        await biz.AddTodoAsync(Todo("zhaoliu", "evt-2"));
        var byEvent = (await biz.ProcessAsync(new Input_ProcessReviewsTodoByEventId("evt-2", "批量"))).ResultValue;
        Assert.Equal(["wangwu", "zhaoliu"], byEvent.Select(i => i.OwnerId));
        Assert.Equal(["lisi"], (await h.TodosAsync()).Select(t => t.OwnerId));

        var at = DateTimeOffset.Now.AddDays(-1);
        var listed = (await biz.AddTodosAsync(new CmdArgs_AddReviewsTodoList(h.Definition, await h.InstanceAsync("BX-1"),
            [new("wangwu", "王五")], "请复核", "差旅", "/docs/BX-1", "dept", "evt-3", "手工", at, "加急"))).ResultValue;
        Assert.Equal(("请复核", "差旅", "/docs/BX-1", at, "加急"), listed.Select(t => (t.Title, t.Description, t.Link, t.OccurredOn, t.Note)).Single());

        // Runs the removal command itself with a localizer, outside the biz. The result is marked
        // deleted by hand and not processed.
        var removed = new CmdArgs_RemoveReviewsTodo(todo).Execute(h.Get<IStringLocalizer<ReviewsTodoBiz>>()).ResultValue;
        Assert.Equal((true, false, "zhaoliu"), (removed.ManuallyDeleted, removed.IsProcessed, removed.OwnerId));
    }

    [Fact]
    public async Task TodosByHand_RefuseUnknownReferences()
    {
        await using var h = await StartAsync();
        await h.SubmitAsync("BX-1", Reviewers());
        var biz = h.Get<IReviewsTodoBiz>();

        AssertErr(await biz.AddTodoAsync(Todo("nobody", "e")), "404", "找不到指定的用户");
        AssertErr(await biz.AddTodoAsync(Todo("lisi", "e", definitionId: "无此定义")), "404", "找不到指定的流程定义");
        AssertErr(await biz.AddTodoAsync(Todo("lisi", "e", instanceId: "BX-9")), "404", "找不到指定的流程实例");
        AssertErr(await biz.ProcessAsync(new Input_ProcessReviewsTodo(99, "")), "404", "找不到指定的待办项目");
    }
}
