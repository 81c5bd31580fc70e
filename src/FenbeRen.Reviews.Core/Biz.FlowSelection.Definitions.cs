/*
 * A flow selection maps a code to a flow definition id, with an optional note.
 */
using Itminus.FunFlows.Definitions;

namespace FenbeRen.Reviews.Core;

public class FlowSelection
{
    public int Id { set; get; }

    public string Code { set; get; } = string.Empty;

    public string DefinitionId { set; get; } = string.Empty;

    public FlowDefinition? Definition { set; get; }

    public string? Note { set; get; }
}
