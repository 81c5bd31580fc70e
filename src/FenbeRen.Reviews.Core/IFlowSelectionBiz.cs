/*
 * Keeps flow selections, each tying a code such as a document kind to a flow definition id. The
 * biz adds, updates or removes one selection by int id or by code, and returns it or a domain
 * error.
 */
namespace FenbeRen.Reviews.Core;

public interface IFlowSelectionRepo : IRepository<int, FlowSelection>
{
    Task<FlowSelection?> FindByCodeAsync(string code);
}

public interface IFlowSelectionBiz
{
    Task<FSharpResult<FlowSelection, IDomainErr>> AddAsync(Input_NewFlowSelction input);
    Task<FSharpResult<FlowSelection, IDomainErr>> RemoveAsync(int selectionId);
    Task<FSharpResult<FlowSelection, IDomainErr>> RemoveAsync(string selectionCode);
    Task<FSharpResult<FlowSelection, IDomainErr>> UpdateAsync(Input_UpdateFlowSelectionById input);
    Task<FSharpResult<FlowSelection, IDomainErr>> UpdateAsync(Input_UpdateFlowSelectionByCode input);
}
