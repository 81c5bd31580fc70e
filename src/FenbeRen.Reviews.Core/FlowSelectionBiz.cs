/*
 * Manages flow selections, which are codes bound to a flow definition, through a selection repo
 * and a definition repo. Add, remove and update look the selection up by Id or by code and return
 * a domain error result when a precondition fails. On success they return the selection itself.
 * The Id and code overloads share private cores, so validation and saving stay in one place.
 */
namespace FenbeRen.Reviews.Core;

using FenbeRen.Zero.Core;
using Itminus.FunFlows.Abstractions;
using Itminus.FunFlows.Storages;

public class FlowSelectionBiz : IFlowSelectionBiz
{
    private readonly IFlowSelectionRepo _selectionRepo;
    private readonly IFlowDefinitionRepo _definitionRepo;

    public FlowSelectionBiz(
        IFlowSelectionRepo selectionRepo,
        IFlowDefinitionRepo definitionRepo
    )
    {
        _selectionRepo = selectionRepo;
        _definitionRepo = definitionRepo;
    }
    /// <summary>
    /// Codes must be unique: an existing code returns "400" with the clashing Id, and an unknown
    /// DefinitionId returns "404".
    /// </summary>
    public virtual async Task<FSharpResult<FlowSelection, IDomainErr>> AddAsync(Input_NewFlowSelction input)
    {
        var existing = await _selectionRepo.FindByCodeAsync(input.SelectionCode);
        if (existing != null)
            return IDomainFShaprExtensions.ZErr<FlowSelection>(new DummyErr("400", $"指定编码的{nameof(FlowSelection)}已经存在(Code={input.SelectionCode},Id={existing.Id})"));

        var definition = await _definitionRepo.GetByIdAsync(input.DefinitionId);
        if (definition == null)
            return IDomainFShaprExtensions.ZErr<FlowSelection>(new DummyErr("404", "指定的流程定义不存在(Id=" + input.DefinitionId + ")"));

        // Both the navigation and the key are set from the loaded definition, and Note always
        // starts as null.
        var selection = new FlowSelection()
        {
            Code = input.SelectionCode,
            Definition = definition,
            DefinitionId = input.DefinitionId,
            Note = null
        };

        // saveNow: true writes immediately, so the returned selection has already been persisted.
        await _selectionRepo.AddAsync(selection, saveNow: true);
        return selection.ZOk();
    }

    /// <summary>
    /// A missing selection here returns "400", while the update paths return "404" for the same
    /// case.
    /// </summary>
    public virtual async Task<FSharpResult<FlowSelection, IDomainErr>> RemoveAsync(int selectionId)
    {
        var existing = await _selectionRepo.FindAsync(selectionId);
        if (existing == null)
        {
            return IDomainFShaprExtensions.ZErr<FlowSelection>(new DummyErr("400", $"指定{nameof(FlowSelection)}不存在(Id={selectionId})"));
        }
        return await RemoveCoreAsync(existing);
    }

    public virtual async Task<FSharpResult<FlowSelection, IDomainErr>> RemoveAsync(string selectionCode)
    {
        var existing = await _selectionRepo.FindByCodeAsync(selectionCode);
        if (existing == null)
        {
            return IDomainFShaprExtensions.ZErr<FlowSelection>(new DummyErr("400", $"指定{nameof(FlowSelection)}不存在(Code={selectionCode})"));
        }
        return await RemoveCoreAsync(existing);
    }

    private async Task<FSharpResult<FlowSelection, IDomainErr>> RemoveCoreAsync(FlowSelection selection)
    {
        await _selectionRepo.RemoveAsync(selection, saveNow: true);
        return selection.ZOk();
    }

    /// <summary>
    /// The definition is re-validated on every update, and Note is overwritten even when null,
    /// which clears it. The in-place edits are then persisted through the repo's SaveChangesAsync.
    /// </summary>
    private async Task<FSharpResult<FlowSelection, IDomainErr>> UpdateCoreAsync(
        FlowSelection selection,
        string definitionId,
        string? note
    )
    {
        var definition = await _definitionRepo.GetByIdAsync(definitionId);
        if (definition == null)
            return IDomainFShaprExtensions.ZErr<FlowSelection>(new DummyErr("404", "指定的流程定义不存在(Id=" + definitionId + ")"));

        selection.Definition = definition;
        selection.DefinitionId = definitionId;
        selection.Note = note;

        await _selectionRepo.SaveChangesAsync();
        return selection.ZOk();
    }

    public virtual async Task<FSharpResult<FlowSelection, IDomainErr>> UpdateAsync(Input_UpdateFlowSelectionById input)
    {
        var existing = await _selectionRepo.FindAsync(input.SelectionId);
        if (existing == null)
        {
            return IDomainFShaprExtensions.ZErr<FlowSelection>(new DummyErr("404", $"指定{nameof(FlowSelection)}不存在(Id={input.SelectionId})"));
        }
        return await UpdateCoreAsync(existing, input.DefinitionId, input.Note);
    }

    public virtual async Task<FSharpResult<FlowSelection, IDomainErr>> UpdateAsync(Input_UpdateFlowSelectionByCode input)
    {
        var existing = await _selectionRepo.FindByCodeAsync(input.SelectionCode);
        if (existing == null)
        {
            return IDomainFShaprExtensions.ZErr<FlowSelection>(new DummyErr("404", $"指定{nameof(FlowSelection)}不存在(Code={input.SelectionCode})"));
        }

        return await UpdateCoreAsync(existing, input.DefinitionId, input.Note);
    }
}
