using System;
using System.Collections.Generic;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.FSharp.Core;

using FenbeRen.Zero.Core;
using FenbeRen.Reviews.Core.Funs;

namespace FenbeRen.Reviews.Core;

public record CmdArgs_RemoveReviewsTodo(ReviewsTodo Todo);

public static class CmdArgs_Extensions
{
    public static FSharpResult<ReviewsTodo, IDomainErr> Execute(this CmdArgs_AddReviewsTodo cmdargs, IStringLocalizer localizer)
    {
        // The author lookup may yield null, so the ?. accesses below leave both author fields null
        // instead of throwing.
        var author = cmdargs.FlowInstance.GetInstanceAuthor();
        var todo = new ReviewsTodo()
        {
            Title = cmdargs.Title,
            Description = cmdargs.Description,
            Link = cmdargs.Link,
            Note = cmdargs.Note,

            FunId = cmdargs.FunId,
            EventId = cmdargs.EventId,
            EventKind = cmdargs.EventKind,
            OccurredOn = cmdargs.OccurredOn,

            OwnerId = cmdargs.Owner.UserId,
            OwnerName = cmdargs.Owner.UserName,

            FlowDefinitionArea = cmdargs.Definition.Area,
            FlowDefinitionCode = cmdargs.Definition.Code,
            FlowDefinitionId = cmdargs.Definition.Id,
            FlowDefinitionKind = cmdargs.Definition.Kind,
            FlowDefinitionName = cmdargs.Definition.DisplayName,
            FlowDefinitionVersion = cmdargs.Definition.Version,

            FlowInstanceId = cmdargs.FlowInstance.Id,
            FlowInstanceCode = cmdargs.FlowInstance.Code,
            FlowInstanceCreatedAt = cmdargs.FlowInstance.CreatedAt,
            FlowInstanceAuthorId = author?.UserId,
            FlowInstanceAuthorName = author?.UserName,
        };
        // No field is validated here, so this overload always returns Ok.
        return IDomainFShaprExtensions.ZOk<ReviewsTodo>(todo);
    }

    public static FSharpResult<IList<ReviewsTodo>, IDomainErr> Execute(this CmdArgs_AddReviewsTodoList cmdargs, IStringLocalizer localizer)
    {
        var flowInstance = cmdargs.FlowInstance;
        IList<ReviewsTodo> todos = new List<ReviewsTodo>();
        foreach (var p in cmdargs.Owners)
        {
            var r = new CmdArgs_AddReviewsTodo(
                cmdargs.Definition,
                flowInstance,
                p,
                cmdargs.Title,
                cmdargs.Description,
                cmdargs.Link,
                cmdargs.FunId,
                cmdargs.EventId,
                cmdargs.EventKind,
                cmdargs.OccurredOn,
                cmdargs.Note).Execute(localizer);
            if (r.IsError)
                return IDomainFShaprExtensions.ZErr<IList<ReviewsTodo>>(r.ErrorValue);
            var todo = r.ResultValue;
            todos.Add(todo);
        }
        return IDomainFShaprExtensions.ZOk<IList<ReviewsTodo>>(todos);
    }


    /// <summary>
    /// Copies every shared field except Id, so the history keeps Id 0 until it is stored. Its
    /// status defaults to processed now, but both callers overwrite the status fields.
    /// </summary>
    private static ReviewsTodoHistory MakeHistory(this ReviewsTodo todo){
        var history = new ReviewsTodoHistory(){
                        IsProcessed = true,
                        ProcessedAt = System.DateTimeOffset.UtcNow,
                        ManuallyDeleted = false,
                        ManuallyDeletedAt = default,

                        // other properties
                        Title = todo.Title,
                        Description = todo.Description,

                        FunId = todo.FunId,
                        EventId = todo.EventId,
                        EventKind = todo.EventKind,
                        OccurredOn = todo.OccurredOn,

                        Link = todo.Link,
                        Note = todo.Note,

                        // owner
                        OwnerId = todo.OwnerId,
                        OwnerName = todo.OwnerName,

                        // flow definition
                        FlowDefinitionArea = todo.FlowDefinitionArea,
                        FlowDefinitionKind = todo.FlowDefinitionKind,
                        FlowDefinitionId = todo.FlowDefinitionId,
                        FlowDefinitionCode = todo.FlowDefinitionCode,
                        FlowDefinitionName = todo.FlowDefinitionName,
                        FlowDefinitionVersion = todo.FlowDefinitionVersion,

                        // flow instance
                        FlowInstanceId = todo.FlowInstanceId,
                        FlowInstanceCode = todo.FlowInstanceCode,
                        FlowInstanceCreatedAt = todo.FlowInstanceCreatedAt,
                        FlowInstanceAuthorId = todo.FlowInstanceAuthorId,
                        FlowInstanceAuthorName = todo.FlowInstanceAuthorName
                    };
        return history;
    }
    public static FSharpResult<ReviewsTodoHistory, IDomainErr> Execute(this CmdArgs_ProcessReviewsTodo cmdargs, IStringLocalizer localizer)
    {
        var todo = cmdargs.Todo;

        var history = todo.MakeHistory();
        // The status is set explicitly here, so the result does not depend on the defaults chosen
        // in MakeHistory.
        history.IsProcessed = true;
        history.ProcessedAt = System.DateTimeOffset.UtcNow;
        history.Processing = cmdargs.Processing;
        history.ManuallyDeleted = false;
        history.ManuallyDeletedAt = default;
        return IDomainFShaprExtensions.ZOk<ReviewsTodoHistory>(history);
    }

    public static FSharpResult<IList<ReviewsTodoHistory>, IDomainErr> Execute(this CmdArgs_ProcessReviewsTodoList cmdargs, IStringLocalizer localizer)
    {
        IList<ReviewsTodoHistory> histories = new List<ReviewsTodoHistory>();
        foreach(var todo in cmdargs.Todos){
            var r = new CmdArgs_ProcessReviewsTodo(todo, cmdargs.Processing).Execute(localizer);
            if (r.IsError)
                return IDomainFShaprExtensions.ZErr<IList<ReviewsTodoHistory>>(r.ErrorValue);
            var h = r.ResultValue;
            histories.Add(h);
        }
        return IDomainFShaprExtensions.ZOk<IList<ReviewsTodoHistory>>(histories);
    }

    public static FSharpResult<ReviewsTodoHistory, IDomainErr> Execute(this CmdArgs_RemoveReviewsTodo cmdargs, IStringLocalizer localizer)
    {
        var todo = cmdargs.Todo;
        var history = todo.MakeHistory();
        history.IsProcessed = false;
        history.ProcessedAt = default;
        history.Processing = string.Empty;
        history.ManuallyDeleted = true;
        history.ManuallyDeletedAt = System.DateTimeOffset.UtcNow;
        return IDomainFShaprExtensions.ZOk<ReviewsTodoHistory>(history);
    }
}
