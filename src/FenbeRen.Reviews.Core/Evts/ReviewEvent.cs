using Itminus.FunFlows.Funs;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using System.Collections.Generic;

namespace FenbeRen.Reviews.Core.Evts
{
    using Funs;

    /// <summary>
    /// 流程到达节点 - (funcode + 候选人列表）
    /// </summary>
    /// <param name="DefinitionId"></param>
    /// <param name="DefinitionCode"></param>
    /// <param name="InstanceId"></param>
    /// <param name="InstanceCode"></param>
    /// <param name="FunCode"></param>
    /// <param name="FunName"></param>
    /// <param name="Candicates">到达当前节点的候选人列表</param>
    public record ReviewFunArrived(
        string DefinitionId,
        string DefinitionCode,
        string InstanceId,
        string InstanceCode,
        string FunCode,
        string FunName,
        IList<Participant> Candicates
    )
    {
        /// <summary>
        /// Builds the event from the definition, the instance and the node. The participant list is
        /// stored as the same reference that was passed, so later changes to that list show in the
        /// event.
        /// </summary>
        public static ReviewFunArrived New(FlowDefinition def, FlowInstance inst, IFun fun, IList<Participant> participants)
        {
            // All six leading parameters are strings, so swapping two of them still compiles. The
            // order must match the positional record.
            return new ReviewFunArrived(def.Id, def.Code, inst.Id, inst.Code, fun.GetIdentifier(), fun.GetDisplayName(), participants);
        }
    }

    /// <summary>
    /// 流程被通过 (funcode + opinion)
    /// </summary>
    /// <param name="DefinitionId"></param>
    /// <param name="DefinitionCode"></param>
    /// <param name="InstanceId"></param>
    /// <param name="InstanceCode"></param>
    /// <param name="FunCode"></param>
    /// <param name="FunName"></param>
    /// <param name="Opinion"></param>
    public record ReviewFunPassed(
        string DefinitionId,
        string DefinitionCode,
        string InstanceId,
        string InstanceCode,
        string FunCode,
        string FunName,
        ReviewOpinion.Pass Opinion
    )
    {
        /// <summary>
        /// Uses the same field mapping as ReviewFunArrived.New. Only the Pass opinion can be
        /// carried.
        /// </summary>
        public static ReviewFunPassed New(FlowDefinition def, FlowInstance inst, IFun fun, ReviewOpinion.Pass pass)
        {
            return new ReviewFunPassed(def.Id, def.Code, inst.Id, inst.Code, fun.GetIdentifier(), fun.GetDisplayName(), pass);
        }
    }
}
