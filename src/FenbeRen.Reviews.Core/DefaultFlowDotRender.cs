namespace FenbeRen.Reviews.Core;

using System.Text;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using FenbeRen.Reviews.Core.Funs;

public class DefaultFlowDotRender : IFlowDotGraphRender
{
    /// <summary>
    /// Returns the single static serializer, so every renderer shares the same review settings.
    /// </summary>
    public Newtonsoft.Json.JsonSerializer JsonSerializer => DefaultReviewJsonSerializerSettings.JsonSerializer;

    public string ToDot(FlowDefinition workflow, FlowInstance instance)
    {
        Action<StringBuilder> hook = sb =>
        {
            // Each pending node id gets a blue node statement, e.g. pending "n1" yields   "n1"
            // [color=blue].
            if (instance?.Pendings != null)
            {
                foreach (var pending in instance.Pendings)
                {
                    sb.AppendLine($"  \"{pending}\" [color=blue] ");
                }
            }
            if (instance?.Blockings != null)
            {
                foreach (var kpair in instance.Blockings)
                {
                    // The label falls back to the key when the descriptor or its DisplayName is
                    // null or empty, so a blocking "n2" with no DisplayName is labelled "n2".
                    var label = kpair.Value.Descriptor?.DisplayName;
                    label = !string.IsNullOrEmpty(label) ? label : kpair.Key;
                    sb.AppendLine($"  \"{kpair.Key}\" [color=orange; label=\"{label}\"]  ");
                }
            }

            // mark it
            if (instance?.ExecutionStatus == FlowStatus.Completed)
            {
                // Terminal nodes are coloured only for a completed instance, and only for an
                // Approved or Rejected conclusion; any other conclusion adds nothing.
                var conclusion = instance.GetConclusion();
                // we give the final conclusion now
                if (conclusion == ReviewConclusion.Approved)
                {
                    // nameof yields the bare class name, so every fun whose FunKind string
                    // contains "ApprovementFun" anywhere matches.
                    foreach (var fun in workflow.Funs.Where(f => f.FunKind.Contains(nameof(ApprovementFun))))
                    {
                        sb.AppendLine($"  \"{fun.FunIdentifier}\" [color=green] ");
                    }
                }
                if (conclusion == ReviewConclusion.Rejected)
                {
                    foreach (var fun in workflow.Funs.Where(f => f.FunKind.Contains(nameof(RejectionFun))))
                    {
                        sb.AppendLine($"  \"{fun.FunIdentifier}\" [color=red] ");
                    }
                }
            }
        };

        // An empty rankDir makes the private overload skip the rankdir line, leaving Graphviz's
        // default direction.
        return ToDot(workflow, string.Empty, hook);
    }

    /// <summary>
    /// Writes the header, the optional rankdir, one edge line per transition, then the hook's
    /// lines, then the closing brace; the graph name is the workflow Id.
    /// </summary>
    private string ToDot(FlowDefinition workflow, string rankDir, Action<StringBuilder> hook)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"digraph \"{workflow.Id}\" {{");
        if (!String.IsNullOrEmpty(rankDir))
        {
            sb.AppendLine($"  rankdir = \"{rankDir}\";");
        }

        foreach (var t in workflow.Trans)
        {
            sb.AppendLine($"  \"{t.SourceId}\" -> \"{t.TargetId}\" [ label = \"{t.Condition}\" ];");
        }
        if (hook != null)
        {
            hook(sb);
        }

        sb.AppendLine("}");
        return sb.ToString();
    }
}
