using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core.Definitions;
using FenbeRen.Reviews.Core.Instances;
using FenbeRen.Reviews.Core.DocAdaptors;
using FenbeRen.Reviews.Core.Evts;
using FenbeRen.Reviews.Core.Funs;
using Itminus.FunFlows.Flows;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using ReviewsExample;
using static FenbeRen.Reviews.Core.Tests.TestHost;

namespace FenbeRen.Reviews.Core.Tests;

public class ReviewTests
{
    [Fact]
    public async Task Pass_RecordsHistoryMovesTodosAndGoesOn()
    {
        await using var h = await StartAsync();
        await h.SubmitAsync("BX-1", Reviewers());

        // Reviewer id and comment travel in the signal payload and show up unchanged in the
        // history entry.
        var r = await h.ReviewAsync("BX-1", new ReviewOpinion.Pass { ReviewerId = "lisi", Comment = "同意" });

        Assert.True(r.IsOk);
        var instance = await h.InstanceAsync("BX-1");
        var item = Assert.Single(instance.GetHistories());
        Assert.Equal(("dept", "lisi", "同意"), (item.FunId, item.Opinion.ReviewerId, item.Opinion.Comment));
        // A pass at dept publishes passed and then arrival at finance, after the first arrival.
        Assert.Equal(["ReviewFunArrived", "ReviewFunPassed", "ReviewFunArrived"], await h.EventKindsAsync());
        Assert.Equal(["dept", "dept"], (await h.TodoHistoriesAsync()).Select(t => t.FunId));
        Assert.Equal("zhaoliu", Assert.Single(await h.TodosAsync()).OwnerId);
        Assert.Equal(["finance"], instance.Blockings.Keys);
    }

    [Fact]
    public async Task Routes_EmptySignalWaitsReturnGoesBackFailRejects()
    {
        await using var h = await StartAsync();
        await h.SubmitAsync("BX-1", Reviewers());

        await h.ReviewAsync("BX-1", null);
        Assert.Equal(["dept"], (await h.InstanceAsync("BX-1")).Blockings.Keys);
        Assert.Equal(2, (await h.TodosAsync()).Count);

        await h.ReviewAsync("BX-1", new ReviewOpinion.Pass());
        await h.ReviewAsync("BX-1", new ReviewOpinion.Return { FunId = "dept" });
        Assert.Equal(["dept"], (await h.InstanceAsync("BX-1")).Blockings.Keys);
        Assert.Equal(["lisi", "wangwu"], (await h.TodosAsync()).Select(t => t.OwnerId));

        // Fail at dept completes the instance with the Rejected conclusion and publishes
        // ReviewInstanceRejected last.
        await h.ReviewAsync("BX-1", new ReviewOpinion.Fail());
        var instance = await h.InstanceAsync("BX-1");
        Assert.Equal((FlowStatus.Completed, ReviewConclusion.Rejected), (instance.ExecutionStatus, instance.GetConclusion()));
        Assert.Equal(["ReviewFunArrived", "ReviewFunPassed", "ReviewFunArrived", "ReviewFunReturned", "ReviewFunArrived", "ReviewFunFailed", "ReviewInstanceRejected"],
            await h.EventKindsAsync());
        // History holds the opinions in order. The earlier null signal added no entry ahead of the
        // Pass.
        var opinions = instance.GetHistories().Select(i => i.Opinion).ToList();
        Assert.IsType<ReviewOpinion.Pass>(opinions[0]);
        Assert.Equal("dept", Assert.IsType<ReviewOpinion.Return>(opinions[1]).FunId);
        Assert.IsType<ReviewOpinion.Fail>(opinions[2]);
    }

    [Fact]
    public async Task Approval_ConcludesAndApprovesTheDocument()
    {
        await using var h = await StartAsync();
        // The object returned by AddDocAsync is checked afterwards without reloading it. It starts
        // Committed so that approval can move it to Approved.
        var doc = await h.AddDocAsync("BX-1", DocStatus.Committed);
        await h.SubmitAsync("BX-1", Reviewers());

        // Two passes: the first at dept, the second at finance.
        await h.ReviewAsync("BX-1", new ReviewOpinion.Pass());
        await h.ReviewAsync("BX-1", new ReviewOpinion.Pass());

        var instance = await h.InstanceAsync("BX-1");
        Assert.Equal((FlowStatus.Completed, ReviewConclusion.Approved), (instance.ExecutionStatus, instance.GetConclusion()));
        Assert.Equal("ReviewInstanceApproved", (await h.EventKindsAsync()).Last());
        Assert.Equal(DocStatus.Approved, doc.DocStatus);
    }

    /// <summary>
    /// Records its call in Handled and declines, so the chain moves to the next handler.
    /// </summary>
    public class Declining : IDocApprovementHandler
    {
        public Task<bool> HandleDocApprovedAsync(ReviewInstanceApproved data) => Calls(data, "declined", false);
    }

    /// <summary>
    /// Records its call in Handled and accepts.
    /// </summary>
    public class Accepting : IDocApprovementHandler
    {
        public Task<bool> HandleDocApprovedAsync(ReviewInstanceApproved data) => Calls(data, "accepted", true);
    }

    /// <summary>
    /// Appends "instance code:outcome" to the shared Handled list, then returns the given answer.
    /// </summary>
    private static Task<bool> Calls(ReviewInstanceApproved data, string what, bool answer)
    {
        Handled.Add($"{data.InstanceCode}:{what}");
        return Task.FromResult(answer);
    }

    /// <summary>
    /// Static and shared by both handler types. ApprovementHandlers_StopAtTheFirstThatAccepts is
    /// its only reader.
    /// </summary>
    private static readonly List<string> Handled = new();

    [Fact]
    public async Task ApprovementHandlers_StopAtTheFirstThatAccepts()
    {
        await using var h = await StartAsync();
        // Registers three handler types for the kind 测试单 on the live options value, in the order
        // they are tried.
        h.Get<IOptions<ReviewOptions>>().Value.ApprovementHandlers["测试单"] = [typeof(Declining), typeof(Accepting), typeof(Accepting)];
        var approved = new ReviewInstanceApproved("d", "d", "T-1", "T-1", "f", "f", "测试单");
        var handler = h.Get<IOutboxDocApprovementHandler>();

        // A rejected event adds nothing to Handled, as the final assertion shows.
        await handler.InvokeAsync(h.S, new OutboxMessage { EventKind = "ReviewInstanceRejected", Data = JToken.FromObject(approved) });
        await handler.InvokeAsync(h.S, new OutboxMessage { EventKind = "ReviewInstanceApproved", Data = JToken.FromObject(approved) });

        // Declining ran, the first Accepting accepted, and the second Accepting was never called.
        Assert.Equal(["T-1:declined", "T-1:accepted"], Handled);
    }

    [Fact]
    public async Task DotGraph_ShowsTransitionsBlockingsAndConclusion()
    {
        await using var h = await StartAsync();
        var render = h.Get<IFlowDotGraphRender>();
        await h.SubmitAsync("BX-1", Reviewers());
        await h.SubmitAsync("BX-2", Reviewers());

        // While blocked, transitions carry their opinion labels and the current step is orange. No
        // end node is green yet.
        var blocked = render.ToDot(h.Definition, await h.InstanceAsync("BX-1"));
        Assert.Contains("\"dept\" -> \"rejected\" [ label = \"否决\" ];", blocked);
        Assert.Contains("\"finance\" -> \"approved\" [ label = \"通过\" ];", blocked);
        Assert.Contains("\"dept\" [color=orange; label=\"部门审核\"]", blocked);
        Assert.DoesNotContain("color=green", blocked);

        await h.ReviewAsync("BX-1", new ReviewOpinion.Pass());
        await h.ReviewAsync("BX-1", new ReviewOpinion.Pass());
        // After both passes, the approved end node is green and nothing is red.
        var approved = render.ToDot(h.Definition, await h.InstanceAsync("BX-1"));
        Assert.Contains("\"approved\" [color=green]", approved);
        Assert.DoesNotContain("color=red", approved);

        await h.ReviewAsync("BX-2", new ReviewOpinion.Fail());
        // A fail at dept colours the rejected end node red and nothing green.
        var rejected = render.ToDot(h.Definition, await h.InstanceAsync("BX-2"));
        Assert.Contains("\"rejected\" [color=red]", rejected);
        Assert.DoesNotContain("color=green", rejected);

        // 否决没有转移：实例完结而没有审核结论，不显示为批准
        var noEnd = (await h.Get<IFlowDefinitionDesignerBiz>().UploadAsync(new Input_UploadFlowDefinition(SampleFlow.Json
            .Replace("reimbursement", "short").Replace("\"Version\": 1", "\"Version\": 2").Replace("否决", "退回")))).ResultValue;
        await h.Get<IReviewFlowInstanceBiz>().SubmitAsync(new Input_SubmitReviewFlows_ByDefinitionId(noEnd.Id, DocKind, "BX-3", "", Author, Reviewers()));
        // The third argument signals against this definition instead of the host's Definition.
        await h.ReviewAsync("BX-3", new ReviewOpinion.Fail(), noEnd);
        var ended = await h.InstanceAsync("BX-3");
        // Completed, yet with a null conclusion, so nothing is drawn green.
        Assert.Equal((FlowStatus.Completed, null), (ended.ExecutionStatus, ended.GetConclusion()));
        Assert.DoesNotContain("color=green", render.ToDot(noEnd, ended));
    }
}
