/*
 * Reacts to outbox messages of kind ReviewInstanceApproved. It reads the event data and runs the
 * approvement handler types configured in ReviewOptions for the event's document kind. Messages of
 * any other kind return without doing anything.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core;
using FenbeRen.Reviews.Core.Evts;

namespace FenbeRen.Reviews.Core.DocAdaptors {
    internal class OutboxDocApprovementHandler: IOutboxDocApprovementHandler
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ReviewOptions _reviewOpts;
        public OutboxDocApprovementHandler(
            IServiceProvider sp,
            IOptions<ReviewOptions> reviewOpts
        ) {
            this._serviceProvider = sp;
            this._reviewOpts = reviewOpts.Value;
        }

        public async virtual Task InvokeAsync(IServiceProvider sp, OutboxMessage msg)
        {
            if (msg.EventKind != "ReviewInstanceApproved")
            {
                return;
            }

            // Data that converts to null throws, and the message names the event id and kind.
            var evt = msg.Data.ToObject<ReviewInstanceApproved>() 
                    ?? throw new Exception($"无法转换事件数据为{nameof(ReviewInstanceApproved)}(EvtId={msg.EventId},EvtKind={msg.EventKind})");
            var dockind = evt.ReviewsDocKind;

            await this.HandleCoreAsync(evt, dockind);
        }

        /// <summary>
        /// Each configured entry whose key equals the doc kind is visited in order. Handler types
        /// are taken from the container, or built with ActivatorUtilities when not registered. A
        /// type that does not implement IDocApprovementHandler throws.
        /// </summary>
        protected async virtual Task HandleCoreAsync(ReviewInstanceApproved data, string dockind){
            var handlers = this._reviewOpts.ApprovementHandlers
                .Where(it => it.Key == dockind);
            foreach (var (_, handlerTypes) in handlers)
            {
                foreach (var handlerType in handlerTypes) {
                    var handler = this._serviceProvider.GetService(handlerType) ?? ActivatorUtilities.CreateInstance(this._serviceProvider, handlerType);
                    if (handler is not IDocApprovementHandler handlerInst){
                        throw new Exception($"{handler.GetType()} does not implements {nameof(IDocApprovementHandler)}");
                    }
                    var handled = await handlerInst.HandleDocApprovedAsync(data);
                    // once succeeded,then we don't invoke left handlers
                    if (handled){
                        break;
                    }
                }
            }
        }

    }
}
