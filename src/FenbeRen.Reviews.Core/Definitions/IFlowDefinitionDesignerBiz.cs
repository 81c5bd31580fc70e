/*
 * Contract for uploading a flow definition, answering with the stored definition or a plain-text
 * error message.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Itminus.FunFlows.Definitions;

namespace FenbeRen.Reviews.Core.Definitions {

    public interface IFlowDefinitionDesignerBiz {
        Task<FSharpResult<FlowDefinition, string>> UploadAsync(Input_UploadFlowDefinition input);
    }
}
