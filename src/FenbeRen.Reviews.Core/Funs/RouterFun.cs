using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Itminus.FunFlows.Funs;
using Itminus.FunFlows.Flows;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using FenbeRen.Reviews.Core.Evts;
using MediatR;
using Itminus.FSharpExtensions;
using FenbeRen.Outbox.Core;

namespace FenbeRen.Reviews.Core.Funs
{
    public class RouterFun : FunBase
    {
        private readonly IReviewsTodoBiz _todoBiz;
        private readonly IOutboxBiz _outboxBiz;
        private readonly IMediator _mediator;
        private readonly ILogger<RouterFun> _logger;

        /// <summary>
        /// Roles and FuncResource are passed into the selection message and are not otherwise used
        /// here.
        /// </summary>
        public IList<string> Roles { get; set; } = new List<string>();
        public const string DefaultSignalName_选人 = "选人";

        [Itminus.FunFlows.Utils.Input]
        public string SignalName_选人 { get; set; } = DefaultSignalName_选人;

        public RouterFun(
            IReviewsTodoBiz todoBiz,
            IOutboxBiz outboxBiz,
            IMediator mediator,
            ILogger<RouterFun> logger
        )
        {
            this._todoBiz = todoBiz;
            this._outboxBiz = outboxBiz;
            this._mediator = mediator;
            this._logger = logger;
        }

        // 选人完成后，下一个funId
        public string TargetFunId { get; set; }
        public string FuncResource {get; set; }

        public override Task SetUpAsync(FunExecutionContext context)
        {
            return Task.CompletedTask;
        }

        public override async Task<IFunResult> ExecuteAsync(FunExecutionContext context)
        {
            this._logger.LogInformation("单据开始选人: {FunName}.", this.DisplayName);

            FlowInstance inst = context.Instance;
            var author = inst.GetInstanceAuthor() ?? throw new Exception("流程未设定发起人，无法通知发起人选择路由节点");
            var msg = Evts.ReviewParticipantsSelection.New(context.Definition, inst, this, author, this.Roles, this.FuncResource);

            var updatedTodos = await
                (from outmsg in this._outboxBiz.PostAsync("ReviewParticipantsSelection", msg)
                 let updatedInst = inst.SetReviewsEventId(this.Identifier, outmsg.EventId.ToString())
                 from todos in _todoBiz.AddTodosAsync(context.Definition, inst, this, new List<Participant>(){ author }, outmsg)
                 select todos
                );
            if (updatedTodos.IsError)
            {
                throw new Exception($"Code={updatedTodos.ErrorValue.Code}, Msg={updatedTodos.ErrorValue.Message}");
            }

            // Suspends under SignalName_选人, which defaults to 选人 but can be set as an input.
            return this.Suspend(context, SignalName_选人);
        }

        public override async Task<IFunResult> ResumeAsync(FunExecutionContext context)
        {
            // parse-signaldata-as-participants
            var participants = context.SignalValue?.ToObject<IList<Participant>>();
            // A missing signal value and one that deserializes to null both end up here.
            if (participants == null)
            {
                throw new Exception($"{this.DisplayName}收到的信号为空");
            }

            // process-todos
            var inst = context.Instance;
            var inst_participants = inst.GetInstanceParticipants();
            inst_participants[this.TargetFunId] = participants;
            inst.SetInstanceParticipants(inst_participants);
            var updatedTodos = await this._todoBiz.TryProcessTodosAsync(inst, this.Identifier);
            if (updatedTodos.IsError)
            {
                throw new Exception($"Code={updatedTodos.ErrorValue.Code}, Msg={updatedTodos.ErrorValue.Message}");
            }

            // >return
            return this.Goto(context, this.TargetFunId);
        }
    }
}
