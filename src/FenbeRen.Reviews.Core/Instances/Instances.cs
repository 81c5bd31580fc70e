/*
 * Immutable records carry the data for submitting a document to review flows and for choosing
 * review participants.
 */
namespace FenbeRen.Reviews.Core.Instances;

using System.Collections.Generic;


/// <summary>
/// Holds an already resolved flow definition and flow instance rather than their identifiers;
/// Participants maps each string key to a list of strings.
/// </summary>
public record CmdArg_SubmitReviewFlows(
    Itminus.FunFlows.Definitions.FlowDefinition Definition
    , Itminus.FunFlows.Flows.FlowInstance Instance
    , string DocKind
    , string DocCode
    , Funs.Participant Author
    , IDictionary<string, IList<string>> Participants
);

public record Input_SubmitReviewFlows(
    string FlowSelectionCode
    , string DocCode
    , string InstanceId
    , Funs.Participant Author
    , IDictionary<string, IList<string>> Participants
);

/// <summary>
/// Unlike the selection-code input, this names the definition directly and also carries DocKind.
/// </summary>
public record Input_SubmitReviewFlows_ByDefinitionId(
    string DefinitionId
    ,string DocKind
    ,string DocCode
    ,string InstanceId
    ,Funs.Participant Author
    ,IDictionary<string,IList<string>> Participants
);

public record Input_ChooseReviewParticipants(
    string DefinitionId
    , string InstanceId
    , IList<string> Participants
);
