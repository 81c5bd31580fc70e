namespace FenbeRen.Reviews.Core;

using System;
using System.Collections.Generic;
using FenbeRen.Reviews.Core.Funs;

public record Input_ProcessReviewsTodo(int TodoId, string Processing);
public record Input_ProcessReviewsTodoByEventId(string EventId, string Processing);

public record CmdArgs_AddReviewsTodo(Itminus.FunFlows.Definitions.FlowDefinition Definition, Itminus.FunFlows.Flows.FlowInstance FlowInstance, Participant Owner, string Title, string Description, string Link, string FunId, string EventId, string EventKind, DateTimeOffset OccurredOn, string Note);
/// <summary>
/// Identical to the single-owner record except that Owners is a list in place of one Participant.
/// </summary>
public record CmdArgs_AddReviewsTodoList(Itminus.FunFlows.Definitions.FlowDefinition Definition, Itminus.FunFlows.Flows.FlowInstance FlowInstance, IList<Participant> Owners, string Title, string Description, string Link, string FunId, string EventId, string EventKind, DateTimeOffset OccurredOn, string Note);

public record CmdArgs_ProcessReviewsTodo(ReviewsTodo Todo, string Processing);
/// <summary>
/// One Processing value applies to the whole list.
/// </summary>
public record CmdArgs_ProcessReviewsTodoList(IList<ReviewsTodo> Todos, string Processing);
