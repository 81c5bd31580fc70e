/*
 * Renders a flow definition together with one instance as DOT graph text, and exposes the JSON
 * serializer it uses.
 */
using Newtonsoft.Json;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;

namespace FenbeRen.Reviews.Core {

    public interface IFlowDotGraphRender {
        JsonSerializer JsonSerializer { get; }
        string ToDot(FlowDefinition workflow, FlowInstance instance);
    }

}
