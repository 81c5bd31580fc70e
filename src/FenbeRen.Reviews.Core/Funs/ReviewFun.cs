using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MediatR;
using Itminus.FSharpExtensions;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Funs;
using Itminus.FunFlows.Utils;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core.Evts;
using Itminus.FunFlows.Flows;
using Newtonsoft.Json.Linq;
namespace FenbeRen.Reviews.Core.Funs
{
    public class ReviewFun : FunBase
    {
        readonly IReviewsTodoBiz _todoBiz;
        readonly IOutboxBiz _outboxBiz;
        readonly IMediator _mediator;
        readonly ILogger<ReviewFun> _logger;

        public override Task SetUpAsync(FunExecutionContext context)
        {
            // ExecuteAsync branches on the count of this list, so this must run first. The field
            // starts as an empty list, so if set-up never ran, ExecuteAsync treats the step as
            // having no candidates and goes to the router.
            _candicates = context.Instance.GetCurrentCandicates(this.Identifier);

            return Task.CompletedTask;
        }

        /// <summary>
        /// 信号名称，默认值是`等待审核`
        /// </summary>
        /// <value>
        /// The name of the signal.
        /// </value>
        [Input]
        public string SignalName { get; set; } = DefaultSignalName;
        /// <summary>
        /// This is the starting value of SignalName. Every Suspend call in this class waits on
        /// SignalName, so changing it changes which signal resumes the step.
        /// </summary>
        public const string DefaultSignalName = "等待审核";

        /// <summary>
        /// 角色列表
        /// </summary>
        /// <value>
        /// The roles.
        /// </value>
        [Input]
        public IList<string> Roles { get; set; } = new List<string>();

        private IList<Participant> _candicates = new List<Participant>();

        public ReviewFun(IReviewsTodoBiz todoBiz, IOutboxBiz outboxBiz, IMediator mediator, ILogger<ReviewFun> logger)
        {
            _todoBiz = todoBiz;
            _outboxBiz = outboxBiz;
            _mediator = mediator;
            _logger = logger;
        }

        [Input]
        public string FuncResource {get;set;}

        /// <summary>
        /// Builds a new descriptor on every call, and the Guid keeps its identifier unique: an
        /// Identifier of "R1" gives "选定责任人:R1(" plus a fresh Guid and ")". Extras pass the router
        /// this step's id as TargetFunId, FuncResource with null replaced by an empty string, and
        /// the Roles list, while both command lists stay empty.
        /// </summary>
        FunDescriptor MakeRouterNode() => new FunDescriptor
        {
            FunIdentifier = $"选定责任人:{this.Identifier}({Guid.NewGuid()})",
            DisplayName = "选定责任人",
            FunKind = Utils.MapFunTypeToFunKind(typeof(RouterFun)),
            BindInputCmds = new List<ICmdBindFunInput>(),
            BindOutputCmds = new List<ICmdBindOutput>(),
            Extras = new Dictionary<string, JToken>
            {
                { "TargetFunId", JToken.FromObject(this.Identifier) },
                { "FuncResource", JToken.FromObject(this.FuncResource ?? "")},
                { "Roles", JToken.FromObject(this.Roles)}
            }
        };

        public async override Task<IFunResult> ExecuteAsync(FunExecutionContext context)
        {
            // With nobody to review, control goes to the router step instead of suspending.
            if (_candicates.Count == 0)
            {
                var routerFunc = MakeRouterNode();
                _logger.LogInformation("单据开始执行: {FunName}未填审批人，跳转到路由节点({routerId})", this.DisplayName, routerFunc.FunIdentifier);
                return this.Goto(context, routerFunc, normal: true);
            }
            var e = ReviewFunArrived.New(context.Definition, context.Instance, this, _candicates);
            // The outbox message is posted first so that its EventId can be recorded on the
            // instance under this step and handed to AddTodosAsync along with the candidates. The
            // combined result is checked below.
            var addTodoResult = await _outboxBiz.PostAsync("ReviewFunArrived", e)
                .Select(outmsg => {
                    // Bind OutboxMessage ID in FlowInstance, so that outbox can be related with the running flow instance.
                    var newInstance = context.Instance.SetReviewsEventId(this.Identifier, outmsg.EventId.ToString());
                    return (outmsg: outmsg, instance: newInstance);
                })
                .SelectMany(c => _todoBiz.AddTodosAsync(context.Definition, context.Instance, this, _candicates, c.outmsg),
                    (c, todos) => todos
                );
            if (addTodoResult.IsError)
            {
                throw new Exception($"Code={addTodoResult.ErrorValue.Code}, Msg={addTodoResult.ErrorValue.Message}");
            }
            _logger.LogInformation("单据开始执行: {FunName}.后续审批人: {candicates}", this.DisplayName, String.Join("|", _candicates));
            // The step now waits on SignalName, and ResumeAsync handles the signal that wakes it.
            return this.Suspend(context, SignalName, persist: false);
        }

        public async override Task<IFunResult> ResumeAsync(FunExecutionContext context)
        {
            var signalValue = context.SignalValue;
            // Parsing is skipped when the signal value is null. Either that or a null parse leaves
            // the step suspended on the same signal, with no history added and no event posted.
            ReviewOpinion? opinion = signalValue == null ? null : ReviewOpinion.FromSignalValue(signalValue);
            if (opinion is null)
            {
                return this.Suspend(context, SignalName, persist: false); // do nothing
            }

            return await opinion.MatchAsync(async pass =>
            {
                _logger.LogInformation("单据节点{FunName}通过，{reviewer}: {comment}", this.DisplayName, pass.ReviewerName, pass.Comment);
                context.Instance.AppendHistoryItem(this.Identifier, pass);

                var e = ReviewFunPassed.New(context.Definition, context.Instance, this, pass);
                var updateTodoResult = await _outboxBiz.PostAsync("ReviewFunPassed", e)
                    .SelectMany( // Always update all candicates todos to history to let submitter view all candicates reviewing result
                        async outmsg => await _todoBiz.TryProcessTodosAsync(context.Instance, Identifier),
                        (outmsg, historyItems) => historyItems
                    );
                if (updateTodoResult.IsError)
                {
                    throw new Exception($"Code={updateTodoResult.ErrorValue.Code}, Msg={updateTodoResult.ErrorValue.Message}");
                }

                // An approval follows the route with this condition value.
                return this.Next(context, Condition_审核通过);
            }, async fail =>
            {
                _logger.LogInformation("单据节点{FunName}否决，{reviewer}: {comment}", DisplayName, fail.ReviewerName, fail.Comment);
                context.Instance.AppendHistoryItem(this.Identifier, fail);


                var e = ReviewFunFailed.New(context.Definition, context.Instance, this, fail);
                var updateTodoResult = await _outboxBiz.PostAsync("ReviewFunFailed", e)
                    .SelectMany( // Always update all candicates todos to history to let submitter view all candicates reviewing result
                        async outmsg => await _todoBiz.TryProcessTodosAsync(context.Instance, Identifier),
                        (outmsg, historyItems) => historyItems
                    );
                if (updateTodoResult.IsError)
                {
                    throw new Exception($"Code={updateTodoResult.ErrorValue.Code}, Msg={updateTodoResult.ErrorValue.Message}");
                }

                // A rejection follows the route with the rejection condition instead.
                return this.Next(context, Condition_审核拒绝);
            }, async ret =>
            {
                _logger.LogInformation("单据节点{FunName}回退：{reviewer}: {funId}", DisplayName, ret.ReviewerName, ret.FunId);
                context.Instance.AppendHistoryItem(this.Identifier, ret);

                var e = ReviewFunReturned.New(context.Definition, context.Instance, this, ret);
                var updateTodoResult = await _outboxBiz.PostAsync("ReviewFunReturned", e)
                    .SelectMany( // Always update all candicates todos to history to let submitter view all candicates reviewing result
                        async outmsg => await _todoBiz.TryProcessTodosAsync(context.Instance, Identifier),
                        (outmsg, historyItems) => historyItems
                    );
                if (updateTodoResult.IsError)
                {
                    throw new Exception($"Code={updateTodoResult.ErrorValue.Code}, Msg={updateTodoResult.ErrorValue.Message}");
                }

                // A return opinion names its target step, so the flow jumps straight to ret.FunId
                // instead of following a condition.
                return this.Goto(context, ret.FunId);
            });
        }

        /// <summary>
        /// Condition value passed to Next when the review passes.
        /// </summary>
        public const string Condition_审核通过 = "通过";

        /// <summary>
        /// Condition value passed to Next when the review is rejected.
        /// </summary>
        public const string Condition_审核拒绝 = "否决";

        public const string RecordKey_Candicates = "Candicates";
    }
}
