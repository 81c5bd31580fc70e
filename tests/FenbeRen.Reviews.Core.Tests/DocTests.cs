/*
 * Tests the reimbursement document's status rules through ReimbursementDocBiz, each on a fresh
 * TestHost that already maps DocKind to the sample flow. Committing a draft starts a review
 * instance. Every refused transition is checked for its error code and for text in its message.
 */
using FenbeRen.Reviews.Core.Funs;
using ReviewsExample;
using static FenbeRen.Reviews.Core.Tests.TestHost;

namespace FenbeRen.Reviews.Core.Tests;

public class DocTests
{
    [Fact]
    public async Task Commit_SubmitsTheReviewFlowOfTheDocKind()
    {
        await using var h = await StartAsync();
        await h.AddDocAsync("BX-1", DocStatus.Draft);

        // The instance is then read back with the document code as its id, so commit files the
        // flow instance under the same code.
        var r = await h.Get<ReimbursementDocBiz>().CommitAsync("BX-1");

        Assert.Equal(DocStatus.Committed, r.ResultValue.DocStatus);
        var instance = await h.InstanceAsync("BX-1");
        Assert.Equal(DocKind, instance.GetReviewsDocKind());
        Assert.Equal(Author, instance.GetInstanceAuthor());
        // Exactly one blocking, and it waits on the router's participant-selection signal, not on
        // a review step.
        Assert.Equal(RouterFun.DefaultSignalName_选人, Assert.Single(instance.Blockings).Value.SignalName);
    }

    [Fact]
    public async Task StateRules_AllowOnlyTheirTransitions()
    {
        await using var h = await StartAsync();
        var biz = h.Get<ReimbursementDocBiz>();
        // A code with no stored document gives 404 before any status is checked.
        AssertErr(await biz.CommitAsync("无此单据"), "404", "找不到指定的凭证");

        var committed = await h.AddDocAsync("BX-C", DocStatus.Committed);
        // Both forms are used: the document object here, the plain code string elsewhere.
        AssertErr(await biz.CommitAsync(committed), "400", "凭证非草案状态");
        AssertErr(await biz.MarkDeletedAsync(committed), "400", "凭证已进审批流程");

        var draft = await h.AddDocAsync("BX-D", DocStatus.Draft);
        AssertErr(await biz.ApproveAsync(draft), "400", "凭证非提交状态, 不可批准");
        AssertErr(await biz.RejectAsync(draft), "400", "凭证非提交状态, 不可否决");
        Assert.Equal(DocStatus.Removed, (await biz.MarkDeletedAsync("BX-D")).ResultValue.DocStatus);

        // The refused calls above left BX-C Committed, so it can be rejected. After that it counts
        // as finished and cannot return to draft.
        Assert.Equal(DocStatus.Rejected, (await biz.RejectAsync("BX-C")).ResultValue.DocStatus);
        AssertErr(await biz.DraftAsync(committed), "400", "凭证为完结状态");

        // A committed document can go back to draft. It is then reused as "again" for the case
        // below.
        var again = await h.AddDocAsync("BX-R", DocStatus.Committed);
        Assert.Equal(DocStatus.Draft, (await biz.DraftAsync("BX-R")).ResultValue.DocStatus);

        // 未配置审批流程的单据种类不能提交
        await h.Get<IFlowSelectionBiz>().RemoveAsync(DocKind);
        // This is reported as 500, unlike the 400 used for status errors, and the message names
        // the kind.
        AssertErr(await biz.CommitAsync(again), "500", $"尚未为{DocKind}配置审批流程");
    }
}
