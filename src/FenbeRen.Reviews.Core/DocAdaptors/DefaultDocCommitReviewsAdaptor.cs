/*
 * Starts review flows for a document. It looks up the flow selection configured for the document
 * kind and builds a submit input carrying the author. It then passes that input to the flow
 * instance business layer and logs the outcome either way. The submit result is returned to the
 * caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Itminus.FunFlows.Flows;
using Microsoft.FSharp.Core;
using Microsoft.Extensions.Logging;
using FenbeRen.Zero.Core;
using FenbeRen.Reviews.Core.Instances;
using FenbeRen.Reviews.Core.Funs;

namespace FenbeRen.Reviews.Core.DocAdaptors {

    internal class DefaultDocCommitReviewsAdaptor : IDocCommitAdaptor {
        
        private readonly IFlowSelectionRepo _selectionRepo;
        private readonly IReviewFlowInstanceBiz _flowInstanceBiz;
        private readonly ILogger<DefaultDocCommitReviewsAdaptor> _logger;

        public DefaultDocCommitReviewsAdaptor(
            IFlowSelectionRepo selectionRepo,
            IReviewFlowInstanceBiz flowInstanceBiz,
            ILogger<DefaultDocCommitReviewsAdaptor> logger
        ) {
            this._selectionRepo = selectionRepo;
            this._flowInstanceBiz = flowInstanceBiz;
            this._logger = logger;
        }

        /// <summary>
        /// docKind is used as the selection code. A missing selection, or one whose DefinitionId is
        /// null or empty, returns a "500" error before anything is submitted.
        /// </summary>
        public async virtual Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>> SubmitReviewsFlowAsync(string docKind, string docCode, string authorId, string authorName) {
            // find out selection & definition Id
            var selection = await this._selectionRepo.FindByCodeAsync(docKind);
            var definitionId = selection?.DefinitionId;
            if (string.IsNullOrEmpty(definitionId)) {
                return IDomainFShaprExtensions.ZErr<IEnumerable<FlowInvocationRecord>>(new DummyErr("500", $"尚未为{docKind}配置审批流程"));
            }
            // The document code serves as both DocCode and InstanceId, and the dictionary starts
            // empty. definitionId is only logged here and is not part of the input.
            var input = new Input_SubmitReviewFlows(
                docKind, 
                DocCode: docCode, 
                InstanceId: docCode, 
                new Participant(authorId, authorName),
                new Dictionary<string, IList<string>>(0)
            );
            this._logger.LogInformation("【审核流】开始提交{docKind}审核流：defId={definitionId}，instanceId={instanceId}, author=({userId},{userName})",
                docKind,
                definitionId,
                input.InstanceId, input.Author.UserId, input.Author.UserName);
            
            // acutally submit the revew flows
            var result = await this._flowInstanceBiz.SubmitAsync(input);
            // Failures are logged with their code and message but still returned. On success, the
            // comma-joined instance ids of all returned flows are logged.
            if (result.IsError) {
                var err = result.ErrorValue;
                this._logger.LogError("【审核流】提交审核流失败：{errCode}, msg={errMsg}", err.Code, err.Message);
            } else {
                var flows = result.ResultValue;
                var instanceIds = string.Join(",", flows.Select(r => r.Instance.Id));
                this._logger.LogInformation("【审核流】{docKind}审核流已成功提交：实例Id={instanceIds}", docKind, instanceIds);
            }
            return result;
        }
    }

}
