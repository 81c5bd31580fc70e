/*
 * Starts the review flows for a document identified by kind and code. It returns the invocation
 * records of the started flows or a domain error.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using FenbeRen.Zero.Core;
using Itminus.FunFlows.Flows;

namespace FenbeRen.Reviews.Core {
    public interface IDocCommitAdaptor {        
        Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>> SubmitReviewsFlowAsync(string docKind, string docCode, string authorId, string authorName);
    }
}
