/*
 * Builds the event records raised when a review step fails or is returned, or when a review
 * instance ends approved or rejected. Each record copies identity fields from a flow definition, a
 * flow instance and a fun, so a handler can tell which flow, run and step raised it. Step outcomes
 * also carry the reviewer's opinion, while instance outcomes carry the document kind.
 */
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Funs;
using FenbeRen.Reviews.Core.Funs;

namespace FenbeRen.Reviews.Core.Evts;

public record ReviewFunFailed(string DefinitionId, string DefinitionCode,
    string InstanceId, string InstanceCode,
    string FunCode, string FunName,
    ReviewOpinion.Fail Opinion)
{
    /// <summary>
    /// FunCode takes the fun's identifier and FunName its display name, and the other factories map
    /// them the same way.
    /// </summary>
    public static ReviewFunFailed New(FlowDefinition def, FlowInstance inst, IFun fun, ReviewOpinion.Fail fail)
    {
        return new ReviewFunFailed(def.Id, def.Code,
            inst.Id, inst.Code,
            fun.GetIdentifier(), fun.GetDisplayName(),
            fail);
    }
}

public record ReviewFunReturned(string DefinitionId, string DefinitionCode,
                                string InstanceId, string InstanceCode,
                                string FunCode, string FunName,
                                ReviewOpinion.Return Opinion)
{
    public static ReviewFunReturned New(FlowDefinition def, FlowInstance inst, IFun fun, ReviewOpinion.Return ret)
    {
        return new ReviewFunReturned(def.Id, def.Code,
            inst.Id, inst.Code,
            fun.GetIdentifier(), fun.GetDisplayName(),
            ret);
    }
}

public record ReviewInstanceApproved(string DefinitionId, string DefinitionCode,
                                     string InstanceId, string InstanceCode,
                                     string FunCode, string FunName,
                                     string ReviewsDocKind)
{

    /// <summary>
    /// A null document kind becomes an empty string, so a record built through New never has a null
    /// ReviewsDocKind.
    /// </summary>
    public static ReviewInstanceApproved New(FlowDefinition def, FlowInstance inst, IFun fun)
    {
        return new ReviewInstanceApproved(def.Id, def.Code,
            inst.Id, inst.Code,
            fun.GetIdentifier(), fun.GetDisplayName(),
            inst.GetReviewsDocKind() ?? string.Empty);
    }
}

public record ReviewInstanceRejected(string DefinitionId, string DefinitionCode,
                                     string InstanceId, string InstanceCode,
                                     string FunCode, string FunName,
                                     string ReviewsDocKind)
{
    /// <summary>
    /// Mirrors the approved factory field for field, including the empty-string fallback for a
    /// missing document kind.
    /// </summary>
    public static ReviewInstanceRejected New(FlowDefinition def, FlowInstance inst, IFun fun)
    {
        return new ReviewInstanceRejected(def.Id, def.Code,
            inst.Id, inst.Code,
            fun.GetIdentifier(), fun.GetDisplayName(),
            inst.GetReviewsDocKind() ?? string.Empty);
    }
}
