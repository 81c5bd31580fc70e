/*
 * Provides the end nodes of a review flow. ExecuteAsync records the concluding verdict on the
 * instance, builds a subclass-specific event, posts it to the outbox under the event's runtime
 * type name, logs the verdict, and moves on with an empty outcome. ApprovementFun and RejectionFun
 * only supply the verdict and the event. The approved event is what
 * ReimbursementApprovementHandler consumes to approve the document.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Itminus.FunFlows.Funs;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core.Evts;

namespace FenbeRen.Reviews.Core.Funs
{
    /// <summary>
    /// 审核结论
    /// </summary>
    public enum ReviewConclusion
    {
        Approved,
        Rejected
    }

    /// <summary>
    /// 审批流的终点节点：设定实例的审核结论，发布结论事件（事件种类为事件记录的名称），结束当前分支
    /// </summary>
    public abstract class ConclusionFunBase : FunBase
    {
        readonly IOutboxBiz _outboxBiz;
        readonly ILogger _logger;

        protected ConclusionFunBase(IOutboxBiz outboxBiz, ILogger logger)
        {
            _outboxBiz = outboxBiz;
            _logger = logger;
        }

        protected abstract ReviewConclusion Conclusion { get; }

        protected abstract object MakeEvent(FunExecutionContext context);

        public async override Task<IFunResult> ExecuteAsync(FunExecutionContext context)
        {
            // The conclusion is set before the event is built and posted, so it is already on the
            // instance if posting fails.
            context.Instance.SetConclusion(this.Conclusion);
            var e = MakeEvent(context);
            // The event kind is the event class name, for example "ReviewInstanceApproved" for
            // ApprovementFun.
            var postResult = await _outboxBiz.PostAsync(e.GetType().Name, e);
            if (postResult.IsError)
            {
                // A failed post throws, so Next is never reached and the flow does not continue
                // past this node.
                throw new Exception($"Code={postResult.ErrorValue.Code}, Msg={postResult.ErrorValue.Message}");
            }
            _logger.LogInformation("单据流程结束: {FunName}，审核结论: {conclusion}", this.DisplayName, this.Conclusion);
            // Passes an empty condition; in SampleFlow no transition leaves an end node.
            return this.Next(context, string.Empty);
        }
    }

    public class ApprovementFun : ConclusionFunBase
    {
        public ApprovementFun(IOutboxBiz outboxBiz, ILogger<ApprovementFun> logger) : base(outboxBiz, logger) { }

        protected override ReviewConclusion Conclusion => ReviewConclusion.Approved;

        protected override object MakeEvent(FunExecutionContext context) => ReviewInstanceApproved.New(context.Definition, context.Instance, this);
    }

    public class RejectionFun : ConclusionFunBase
    {
        public RejectionFun(IOutboxBiz outboxBiz, ILogger<RejectionFun> logger) : base(outboxBiz, logger) { }

        protected override ReviewConclusion Conclusion => ReviewConclusion.Rejected;

        protected override object MakeEvent(FunExecutionContext context) => ReviewInstanceRejected.New(context.Definition, context.Instance, this);
    }
}
