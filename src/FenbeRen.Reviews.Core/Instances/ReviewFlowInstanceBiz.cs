/*
 * Starts review-flow instances, sends them the choose-people signal, and checks accounts against
 * the roles a router step requires. Submission finds a definition, either through a flow selection
 * code or by id, and refuses an instance id that already exists. It then creates a fresh instance,
 * stamps it with the doc code, kind and author, maps participant accounts to users, saves it, and
 * asks the flow invoker to begin it. ChooseCandicates loads an existing definition and instance,
 * maps a list of accounts to participants, and sends that list as JSON with the router's
 * choose-people signal. Every step returns an FSharpResult, and the LINQ query syntax binds these
 * steps together.
 */
namespace FenbeRen.Reviews.Core.Instances;

using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Itminus.FSharpExtensions;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Storages;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using FenbeRen.Zero.Core;
using FenbeRen.One.Claims;
using FenbeRen.One.Users;
using FenbeRen.Reviews.Core.Funs;
using Newtonsoft.Json.Linq;

public class ReviewFlowInstanceBiz: IReviewFlowInstanceBiz {

    /// <summary>
    /// Used to resolve the definition and instance repositories when each call needs them, instead
    /// of holding them as fields.
    /// </summary>
    private readonly IServiceProvider _sp;
    private readonly IFlowSelectionRepo _selectionRepo;
    private readonly IUserRepo _userRepo;
    private readonly IFlowFactory _flowFactory;
    private readonly IFlowInvoker _flowInvoker;
    private readonly ILogger<ReviewFlowInstanceBiz> _logger;

    public ReviewFlowInstanceBiz(IServiceProvider sp,
        IFlowSelectionRepo selectionRepo,
        IUserRepo userRepo,
        IFlowFactory flowFactory, IFlowInvoker flowInvoker,
        ILogger<ReviewFlowInstanceBiz> logger) {
        this._sp = sp;
        this._selectionRepo = selectionRepo;
        this._userRepo = userRepo;
        this._flowFactory = flowFactory;
        this._flowInvoker = flowInvoker;
        this._logger = logger;
    }

    public async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>>
        SubmitAsync(Input_SubmitReviewFlows input)
    {
        // The null-conditional means that an unknown selection code and a selection with an empty
        // DefinitionId both end in the same "not configured" 500 error.
        var definitionId = (await _selectionRepo.FindByCodeAsync(input.FlowSelectionCode))?.DefinitionId;
        if(string.IsNullOrEmpty(definitionId)) {
            return IDomainFShaprExtensions.ZErr<IEnumerable<FlowInvocationRecord>>(new DummyErr("500", "尚未为" + input.FlowSelectionCode + "配置审批流程"));
        }
        // The instance id falls back to DocCode when InstanceId is null or empty; for example, an
        // InstanceId of "" with a DocCode of "D-1" gives an instance id of "D-1".
        var instanceId = string.IsNullOrEmpty(input.InstanceId)? input.DocCode: input.InstanceId;

        // Each from clause runs on the result of the one before, so SubmitCoreAsync is reached
        // only with a newly created definition and instance pair.
        return await (
            from flowDefinitionAndInstance in MapInputToFlowDefinitionAndInstanceAsync(_sp, definitionId!, instanceId)
            let definition = flowDefinitionAndInstance.Item1
            let instance = flowDefinitionAndInstance.Item2
            let cmdarg = new CmdArg_SubmitReviewFlows(
                definition, instance, input.FlowSelectionCode, input.DocCode, input.Author, input.Participants)
            from records in SubmitCoreAsync(cmdarg)
            select records
        );
    }

    public async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>>
        SubmitAsync(Input_SubmitReviewFlows_ByDefinitionId input)
    {
        // Unlike the selection-code overload, an empty id is a 400 input error here, because no
        // configuration lookup took place.
        if(string.IsNullOrEmpty(input.DefinitionId)) {
            return IDomainFShaprExtensions.ZErr<IEnumerable<FlowInvocationRecord>>(new DummyErr("400", "流程定义id不可为空"));
        }
        var instanceId = string.IsNullOrEmpty(input.InstanceId)? input.DocCode: input.InstanceId;

        // This overload takes the doc kind straight from input.DocKind, while the other overload
        // uses the selection code as the kind.
        return await (
            from flowDefinitionAndInstance in MapInputToFlowDefinitionAndInstanceAsync(_sp, input.DefinitionId, instanceId)
            let definition = flowDefinitionAndInstance.Item1
            let instance = flowDefinitionAndInstance.Item2
            let cmdarg = new CmdArg_SubmitReviewFlows(
                definition, instance, input.DocKind, input.DocCode, input.Author, input.Participants)
            from records in SubmitCoreAsync(cmdarg)
            select records
        );
    }

    /// <summary>
    /// The order of steps is: stamp the instance, resolve participants, attach them, save the
    /// instance, then begin the flow. BeginAsync receives only instance.Id, so saving comes before
    /// it. Flow-run errors are turned into a 400 DummyErr whose text is e.ToString(), with an
    /// interpolated message used if that is null.
    /// </summary>
    protected virtual async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>>
        SubmitCoreAsync(CmdArg_SubmitReviewFlows cmdarg)
    {
        var instance = cmdarg.Instance;
        // SetInstanceProps always returns Ok, so its result is not consulted here.
        this.SetInstanceProps(instance, cmdarg.DocKind, cmdarg.DocCode, cmdarg.Author);
        return await (
            from participants in MapInputParticipantIdToParticipantsAsync(cmdarg.Participants)
            from x in FSharpResultFactory.ToOkResult<FlowInstance, IDomainErr>(instance.SetInstanceParticipants(participants)).ToTask()
            let instanceRepo = this._sp.GetRequiredService<IFlowInstanceRepo>()
            from e in instanceRepo.AddInstanceAsync(instance).WithOkResult<FlowInstance, IDomainErr>(instance)
            from submitRecords in _flowInvoker.BeginAsync(_sp, instance.Id)
                .SelectError<IEnumerable<FlowInvocationRecord>, IFlowRunError, IDomainErr>(
                        e => new DummyErr("400",
                        e.ToString() ?? $"流程启动出错：{e}")
                    )
            select submitRecords
        );
    }

    /// <summary>
    /// The selectionCode parameter becomes the instance's reviews doc kind. Callers pass either the
    /// selection code or an explicit DocKind into it.
    /// </summary>
    private FSharpResult<ValueTuple, IDomainErr> SetInstanceProps(FlowInstance instance,
        string selectionCode, string docCode, Participant author){
        instance.SetCode(docCode)
            .SetReviewsDocKind(selectionCode)
            .SetInstanceAuthor(author);
            return IDomainFShaprExtensions.ZOk<ValueTuple>(default(ValueTuple));
    }

    /// <summary>
    /// Fails with 404 when the definition is missing and with 400 when an instance with this id
    /// already exists, which makes submission a one-time start for each id. Otherwise it has the
    /// factory build a new instance under that id.
    /// </summary>
    private async Task<FSharpResult<(FlowDefinition, FlowInstance), IDomainErr>> 
        MapInputToFlowDefinitionAndInstanceAsync(IServiceProvider sp, string definitionId, string instanceId)
    {
        var definition = await sp.GetRequiredService<IFlowDefinitionRepo>().GetByIdAsync(definitionId);
        if(definition is null) {
            return IDomainFShaprExtensions.ZErr<(FlowDefinition, FlowInstance)>(new DummyErr("404", "指定的流程定义不存在(DefinitionId=" + definitionId + ")"));
        }
        var instanceRepo = sp.GetRequiredService<IFlowInstanceRepo>();
        var instance = await instanceRepo.GetByIdAsync(instanceId);
        if(instance is not null){
            return IDomainFShaprExtensions.ZErr<(FlowDefinition, FlowInstance)>(new DummyErr("400", "指定的流程实例已经启动(InstanceId=" + instanceId + ")"));
        }
        instance = await _flowFactory.CreateNewInstanceAsync(instanceRepo, definition, instanceId, null, null);
        return IDomainFShaprExtensions.ZOk<(FlowDefinition, FlowInstance)>((definition, instance));
    }


    /// <summary>
    /// A single user query covers every distinct account across all groups, and then each group is
    /// rebuilt in its input order. For example, {"a": ["u1","u2"], "b": ["u1"]} queries u1 and u2
    /// once, and both groups get a Participant for u1. The first unknown account aborts the whole
    /// mapping with 404. An empty group stays an empty list, and an empty dictionary gives an empty
    /// Ok.
    /// </summary>
    private async Task<FSharpResult<Dictionary<string, IList<Participant>>, IDomainErr>>
        MapInputParticipantIdToParticipantsAsync(IDictionary<string, IList<string>> inputParticipantIds)
    {
        List<string> userIds = inputParticipantIds.SelectMany(p => p.Value).Distinct().ToList();
        var users = await this._userRepo.ListAllAsync(q => q.Where(u => userIds.Contains(u.Account)));
        var participants = new Dictionary<string, IList<Participant>>();
        foreach(var inputParticipantId in inputParticipantIds) {
            List<Participant> v = new();
            foreach(var participantId in inputParticipantId.Value) {
                // Matches by Account against the already-fetched users, so no further query runs
                // for each participant.
                var u = users.FirstOrDefault(u => u.Account == participantId);
                if(u is null) {
                    return IDomainFShaprExtensions.ZErr<Dictionary<string, IList<Participant>>>(new DummyErr("404", "指定的用户不存在（参与人Id=" + participantId + "）"));
                }
                var p = new Participant(u.Account, u.Name);
                v.Add(p);
            }
            participants[inputParticipantId.Key] = v;
        }
        return IDomainFShaprExtensions.ZOk<Dictionary<string, IList<Participant>>>(participants);
    }

    /// <summary>
    /// A null or empty participant list is rejected before any repository access. Unlike
    /// submission, this path requires the instance to already exist. Signal failures are reported
    /// as 500, where BeginAsync failures are reported as 400.
    /// </summary>
    public async Task<FSharpResult<IEnumerable<FlowInvocationRecord>, IDomainErr>> ChooseCandicates(
        Input_ChooseReviewParticipants input)
    {
        if(input.Participants is null || input.Participants.Count == 0) {
            return IDomainFShaprExtensions.ZErr<IEnumerable<FlowInvocationRecord>>(new DummyErr("400", "参与人不可为空"));
        }
        return await (
            from fiAndDef in FindFlowDefinitionAndInstanceAsync(this._sp, input.DefinitionId, input.InstanceId)
            let definition = fiAndDef.Item1
            let instance = fiAndDef.Item2
            from participants in MapUserIdListToParticipantsAsync(input.Participants)
            let instanceRepo = this._sp.GetRequiredService<IFlowInstanceRepo>()
            from records in _flowInvoker.SignalAsync(
                _sp, instanceRepo, definition, instance, RouterFun.DefaultSignalName_选人,
                Newtonsoft.Json.Linq.JToken.FromObject(participants))
                .SelectError<IEnumerable<FlowInvocationRecord>, IFlowRunError, IDomainErr>(
                        e => new DummyErr("500",
                        e.ToString() ?? $"流程启动出错：{e}")
                    )
            select records
         );
    }

    /// <summary>
    /// This mirrors MapInputToFlowDefinitionAndInstanceAsync with the instance check reversed: a
    /// missing instance is a 404 here, and nothing is created.
    /// </summary>
    private async Task<FSharpResult<(FlowDefinition, FlowInstance), IDomainErr>> 
        FindFlowDefinitionAndInstanceAsync(IServiceProvider sp, string definitionId, string instanceId)
    {
        var definition = await sp.GetRequiredService<IFlowDefinitionRepo>().GetByIdAsync(definitionId);
        if(definition is null){
            return IDomainFShaprExtensions.ZErr<(FlowDefinition, FlowInstance)>(new DummyErr("404", "指定的流程定义不存在(DefinitionId=" + definitionId + ")"));
        }
        var instance = await sp.GetRequiredService<IFlowInstanceRepo>().GetByIdAsync(instanceId);
        if(instance is null) {
            return IDomainFShaprExtensions.ZErr<(FlowDefinition, FlowInstance)>(new DummyErr("404", "指定的流程实例不存在(InstanceId=" + instanceId + ")"));
        }
        return IDomainFShaprExtensions.ZOk<(FlowDefinition, FlowInstance)>((definition, instance));
    }

    /// <summary>
    /// Duplicates in the input are kept in the output, because the loop walks the original list and
    /// not the distinct one; ["u1","u1"] yields two Participant entries.
    /// </summary>
    private async Task<FSharpResult<IList<Participant>, IDomainErr>>
        MapUserIdListToParticipantsAsync(IList<string> inputParticipantIds)
    {
        List<string> userIds = inputParticipantIds.Distinct().ToList();
        var users = await this._userRepo.ListAllAsync(q => q.Where(u => userIds.Contains(u.Account)));
        IList<Participant> participants = new List<Participant>();
        foreach(var participantId in inputParticipantIds) {
            var u = users.FirstOrDefault(u => u.Account == participantId);
            if(u is null) {
                return IDomainFShaprExtensions.ZErr<IList<Participant>>(new DummyErr("404", $"指定的用户不存在（参与人Id={participantId}）"));
            }
            var p = new Participant(u.Account, u.Name);
            participants.Add(p);
        }
        // Any unknown account has already returned above, so this branch is taken only when the
        // input list itself is empty.
        if(participants.Count == 0) {
            return IDomainFShaprExtensions.ZErr<IList<Participant>>(new DummyErr("400", "可用的参与人为空"));
        }
        return IDomainFShaprExtensions.ZOk<IList<Participant>>(participants);
    }

    /// <summary>
    /// The instance must be blocked, and one of its blockings must be a RouterFun, found by
    /// comparing the descriptor's FunKind. If the router descriptor has no Roles extra, or that
    /// list is null or empty, every participant is accepted. Otherwise each account is loaded with
    /// its claims one at a time, and the first unknown account (404) or unauthorised account (403)
    /// ends the check.
    /// </summary>
    public async Task<FSharpResult<ValueTuple, IDomainErr>> ValidateInputParticipantRolesAsync(FlowInstance instance, IList<string> participants)
    {
        var blockings = instance.Blockings;
        if(blockings.Count == 0){
            return IDomainFShaprExtensions.ZErr<ValueTuple>(new DummyErr("400", "流程并未阻塞（id=" + instance.Id + "）"));
        }
        var routerBlocking = blockings.Select(i => i.Value).FirstOrDefault(i => i.Descriptor?.FunKind == Utils.MapFunTypeToFunKind(typeof(RouterFun)));
        if(routerBlocking is null){
            return IDomainFShaprExtensions.ZErr<ValueTuple>(new DummyErr("400", $"流程并未阻塞于{nameof(RouterFun)}（id={instance.Id}）"));
        }
        var d = routerBlocking.Descriptor ?? throw new Exception("未能获取RouterFun描述符");

        // role:
        if(!d.Extras.TryGetValue(nameof(RouterFun.Roles), out var rolesToken)) {
            return IDomainFShaprExtensions.ZOk<ValueTuple>(default(ValueTuple));
        }
        IList<string>? requiredRoles = rolesToken?.ToObject<IList<string>>();
        if(requiredRoles is null || requiredRoles.Count == 0) {
            return IDomainFShaprExtensions.ZOk<ValueTuple>(default(ValueTuple));
        }
        foreach(var participantId in participants) {
            var userWithClaims = await this._userRepo.LoadUserWithClaimsAsync(participantId);
            if(userWithClaims is null) {
                return IDomainFShaprExtensions.ZErr<ValueTuple>(new DummyErr("404", $"指定的用户不存在(account={participantId})"));
            }
            // Only claims whose type is the standard ClaimTypes.Role count; null claim entities
            // are skipped.
            var participantRoles = userWithClaims.UserClaims.Select(uc => uc.ClaimEntity)
                .Where(c => c is not null && c.ClaimType == System.Security.Claims.ClaimTypes.Role)
                .Select(c => c!.ClaimValue).ToList();
            // One shared role is enough; for example, roles ["a","b"] against required ["b"] pass,
            // while roles ["a"] fail.
            if(!participantRoles.Any(r => requiredRoles.Contains(r))) {
                return IDomainFShaprExtensions.ZErr<ValueTuple>(new DummyErr("403", $"用户(account={participantId},Name={userWithClaims.Name})不再当前流程节点配置的权限内"));
            }
        }
        return IDomainFShaprExtensions.ZOk<ValueTuple>(default(ValueTuple));
    }
}
