/*
 * Event data naming the roles for one step of a review flow instance. Alongside the roles it holds
 * the definition and instance ids and codes, the step's identifier and display name, the author,
 * and a resource string.
 */
using System.Collections.Generic;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Funs;
using FenbeRen.Reviews.Core.Funs;

namespace FenbeRen.Reviews.Core.Evts
{
    public record ReviewParticipantsSelection(
        string DefinitionId,
        string DefinitionCode,
        string InstanceId,
        string InstanceCode,
        string FunCode,
        string FunName,
        Participant Author,
        IList<string> Roles,
        string FuncResource
    )
    {
        /// <summary>
        /// Copies Id and Code from the definition and the instance, and takes FunCode and FunName
        /// from the fun's identifier and display name.
        /// </summary>
        public static ReviewParticipantsSelection New(FlowDefinition def, FlowInstance inst, IFun fun, Participant author, IList<string> roles, string funcResource) =>
            new ReviewParticipantsSelection(
                def.Id,
                def.Code,
                inst.Id,
                inst.Code,
                fun.GetIdentifier(),
                fun.GetDisplayName(),
                author,
                roles,
                funcResource
            );
    }
}
