/*
 * Runs review flow instances. Both submit forms and choosing candidates return the invocation
 * records of the flow steps they caused, or a domain error, and role validation checks participant
 * ids against an instance.
 */
namespace FenbeRen.Reviews.Core.Instances;

using Itminus.FunFlows.Flows;

public interface IReviewFlowInstanceBiz
{
    Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>> SubmitAsync(Input_SubmitReviewFlows input);

    Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>> SubmitAsync(Input_SubmitReviewFlows_ByDefinitionId input);

    Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>> ChooseCandicates(Input_ChooseReviewParticipants input);

    Task<FSharpResult<ValueTuple, IDomainErr>> ValidateInputParticipantRolesAsync(FlowInstance instance, IList<string> participants);
}
