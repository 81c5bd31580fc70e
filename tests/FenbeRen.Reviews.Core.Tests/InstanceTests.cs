using FenbeRen.Reviews.Core.Funs;
using FenbeRen.Reviews.Core.Instances;
using Itminus.FunFlows.Flows;
using static FenbeRen.Reviews.Core.Tests.TestHost;

namespace FenbeRen.Reviews.Core.Tests;

public class InstanceTests
{
    [Fact]
    public async Task SubmitBySelectionCode_GivesEachCandidateATodoAndWaits()
    {
        await using var h = await StartAsync();

        Assert.True((await h.SubmitAsync("BX-1", Reviewers())).IsOk);

        var instance = await h.InstanceAsync("BX-1");
        Assert.Equal(("BX-1", DocKind, Author), (instance.Code, instance.GetReviewsDocKind(), instance.GetInstanceAuthor()));
        // Finance candidates are already resolved to users, with display names, while the instance
        // still waits at dept.
        Assert.Equal("赵六", Assert.Single(instance.GetCurrentCandicates("finance")).UserName);
        Assert.Equal(ReviewFun.DefaultSignalName, instance.Blockings["dept"].SignalName);
        // Only arrival at the first step is published, because finance has not been reached.
        Assert.Equal(["ReviewFunArrived"], await h.EventKindsAsync());
        Assert.Equal(["lisi@dept", "wangwu@dept"], (await h.TodosAsync()).Select(t => $"{t.OwnerId}@{t.FunId}"));
    }

    [Fact]
    public async Task SubmitByDefinitionId_UsesTheGivenDocKind()
    {
        await using var h = await StartAsync();

        // Given a definition id, the kind-to-flow selection is bypassed. So 差旅单, which has no
        // selection, can still start, and its kind is stored on the instance.
        var r = await h.Get<IReviewFlowInstanceBiz>().SubmitAsync(
            new Input_SubmitReviewFlows_ByDefinitionId(h.Definition.Id, "差旅单", "CL-1", string.Empty, Author, Reviewers()));

        Assert.True(r.IsOk);
        var instance = await h.InstanceAsync("CL-1");
        Assert.Equal("差旅单", instance.GetReviewsDocKind());
        Assert.Contains("dept", instance.Blockings.Keys);
    }

    [Fact]
    public async Task Submit_RefusesWhatItCannotStart()
    {
        await using var h = await StartAsync();
        var biz = h.Get<IReviewFlowInstanceBiz>();

        // By kind, 差旅单 has no selection configured, which gives 500.
        AssertErr(await biz.SubmitAsync(new Input_SubmitReviewFlows("差旅单", "CL-1", string.Empty, Author, Reviewers())), "500", "尚未为差旅单配置审批流程");
        // An unknown user id gives 404. As the next line checks, nothing is stored for BX-1.
        AssertErr(await h.SubmitAsync("BX-1", new Dictionary<string, IList<string>> { ["dept"] = ["nobody"] }), "404", "参与人Id=nobody");
        Assert.Null(await h.Get<Itminus.FunFlows.Storages.IFlowInstanceRepo>().GetByIdAsync("BX-1"));
        await h.SubmitAsync("BX-2", Reviewers());
        // Submitting the same code a second time is refused with 400.
        AssertErr(await h.SubmitAsync("BX-2", Reviewers()), "400", "已经启动");
        // An empty definition id is a 400 input error. An unknown id is a 404.
        AssertErr(await biz.SubmitAsync(new Input_SubmitReviewFlows_ByDefinitionId("", "差旅单", "CL-2", "", Author, Reviewers())), "400", "流程定义id不可为空");
        AssertErr(await biz.SubmitAsync(new Input_SubmitReviewFlows_ByDefinitionId("无此定义", "差旅单", "CL-2", "", Author, Reviewers())), "404", "流程定义不存在");
    }

    [Fact]
    public async Task ChooseCandicates_LetsTheAuthorPickTheReviewers()
    {
        await using var h = await StartAsync();
        await h.SubmitAsync("BX-1", new Dictionary<string, IList<string>>());
        var (routerId, blocking) = Assert.Single((await h.InstanceAsync("BX-1")).Blockings);
        Assert.Equal(RouterFun.DefaultSignalName_选人, blocking.SignalName);
        Assert.Equal(["ReviewParticipantsSelection"], await h.EventKindsAsync());
        Assert.Equal("zhangsan", Assert.Single(await h.TodosAsync()).OwnerId);

        var r = await h.Get<IReviewFlowInstanceBiz>().ChooseCandicates(new Input_ChooseReviewParticipants(h.Definition.Id, "BX-1", ["lisi"]));

        Assert.True(r.IsOk);
        Assert.Equal(routerId, Assert.Single(await h.TodoHistoriesAsync()).FunId);
        Assert.Equal("lisi@dept", (await h.TodosAsync()).Select(t => $"{t.OwnerId}@{t.FunId}").Single());
        Assert.Equal(ReviewFun.DefaultSignalName, Assert.Single((await h.InstanceAsync("BX-1")).Blockings).Value.SignalName);
    }

    [Fact]
    public async Task ChooseCandicates_RefusesEmptyOrUnknownInput()
    {
        await using var h = await StartAsync();
        await h.SubmitAsync("BX-1", new Dictionary<string, IList<string>>());
        var biz = h.Get<IReviewFlowInstanceBiz>();

        // An empty list gives 400, an unknown user gives 404, and an unknown instance code gives
        // 404.
        AssertErr(await biz.ChooseCandicates(new Input_ChooseReviewParticipants(h.Definition.Id, "BX-1", [])), "400", "参与人不可为空");
        AssertErr(await biz.ChooseCandicates(new Input_ChooseReviewParticipants(h.Definition.Id, "BX-1", ["nobody"])), "404", "参与人Id=nobody");
        AssertErr(await biz.ChooseCandicates(new Input_ChooseReviewParticipants(h.Definition.Id, "BX-9", ["lisi"])), "404", "流程实例不存在");
    }

    [Fact]
    public async Task ValidateRoles_AcceptsCandidatesWithARequiredRole()
    {
        await using var h = await StartAsync();
        await h.SubmitAsync("BX-1", new Dictionary<string, IList<string>>());

        // BX-1 is blocked at the router, and lisi is accepted as a candidate there.
        var r = await h.Get<IReviewFlowInstanceBiz>().ValidateInputParticipantRolesAsync(await h.InstanceAsync("BX-1"), ["lisi"]);

        Assert.True(r.IsOk);
    }

    [Fact]
    public async Task ValidateRoles_RefusesOthersAndNeedsARouterBlocking()
    {
        await using var h = await StartAsync();
        var biz = h.Get<IReviewFlowInstanceBiz>();
        // BX-1 goes straight to dept with lisi, while BX-2 waits at the router.
        await h.SubmitAsync("BX-1", new Dictionary<string, IList<string>> { ["dept"] = ["lisi"] });
        await h.SubmitAsync("BX-2", new Dictionary<string, IList<string>>());
        var atRouter = await h.InstanceAsync("BX-2");

        // wangwu exists but is refused with 403. An unknown account gives 404.
        AssertErr(await biz.ValidateInputParticipantRolesAsync(atRouter, ["wangwu"]), "403", "account=wangwu");
        AssertErr(await biz.ValidateInputParticipantRolesAsync(atRouter, ["nobody"]), "404", "account=nobody");
        // An instance blocked at a review step rather than the router is refused with 400.
        AssertErr(await biz.ValidateInputParticipantRolesAsync(await h.InstanceAsync("BX-1"), ["lisi"]), "400", "并未阻塞于RouterFun");
        // A new FlowInstance with nothing blocking is refused as not blocked.
        AssertErr(await biz.ValidateInputParticipantRolesAsync(new FlowInstance { Id = "BX-3" }, ["lisi"]), "400", "流程并未阻塞");

        // 财务审核未配置角色：任何人都可以
        await h.ReviewAsync("BX-1", new ReviewOpinion.Pass());
        // Once dept passes, the same call on BX-1 that failed above now succeeds, even for wangwu.
        Assert.True((await biz.ValidateInputParticipantRolesAsync(await h.InstanceAsync("BX-1"), ["wangwu"])).IsOk);
    }
}
