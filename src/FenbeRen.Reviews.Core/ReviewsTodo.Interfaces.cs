using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Funs;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core.Funs;

namespace FenbeRen.Reviews.Core;

public interface IReviewsTodoRepo : IRepository<int, ReviewsTodo> { }

public interface IReviewsTodoHistoryRepo : IRepository<int, ReviewsTodoHistory> { }

/// <summary>
/// Each Input_ overload has a MapInputToCmdArgsAsync counterpart that produces the CmdArgs taken by
/// its sibling.
/// </summary>
public interface IReviewsTodoBiz
{
    Task<FSharpResult<ReviewsTodo, IDomainErr>> AddTodoAsync(CmdArgs_AddReviewsTodo cmdargs);
    Task<FSharpResult<CmdArgs_AddReviewsTodo, IDomainErr>> MapInputToCmdArgsAsync(Input_AddReviewsTodo input);
    Task<FSharpResult<ReviewsTodo, IDomainErr>> AddTodoAsync(Input_AddReviewsTodo input);
    Task<FSharpResult<IList<ReviewsTodo>, IDomainErr>> AddTodosAsync(CmdArgs_AddReviewsTodoList cmdargs);
    Task<FSharpResult<IList<ReviewsTodo>, IDomainErr>> AddTodosAsync(FlowDefinition definition, FlowInstance instance, IFun fun, IList<Participant> owners, OutboxMessage outmsg);
    Task<FSharpResult<ReviewsTodoHistory, IDomainErr>> ProcessAsync(CmdArgs_ProcessReviewsTodo cmdargs);
    Task<FSharpResult<CmdArgs_ProcessReviewsTodo, IDomainErr>> MapInputToCmdArgsAsync(Input_ProcessReviewsTodo input);
    Task<FSharpResult<ReviewsTodoHistory, IDomainErr>> ProcessAsync(Input_ProcessReviewsTodo input);
    Task<FSharpResult<IList<ReviewsTodoHistory>, IDomainErr>> ProcessAsync(CmdArgs_ProcessReviewsTodoList cmdargs);
    Task<FSharpResult<IList<ReviewsTodoHistory>, IDomainErr>> ProcessAsync(Input_ProcessReviewsTodoByEventId input);
    Task<FSharpResult<IList<ReviewsTodoHistory>, IDomainErr>> TryProcessTodosAsync(FlowInstance instance, string funId);
}
