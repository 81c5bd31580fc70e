using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Itminus.FSharpExtensions;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Funs;
using Itminus.FunFlows.Storages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.FSharp.Core;
using FenbeRen.One.Users;
using FenbeRen.Outbox.Core;
using FenbeRen.Reviews.Core.Funs;
using FenbeRen.Zero.Core;
using static FenbeRen.Zero.Core.IDomainFShaprExtensions;

namespace FenbeRen.Reviews.Core;

public class ReviewsTodoBiz : IReviewsTodoBiz
{
    private readonly IUserRepo _userRepo;
    private readonly IReviewsTodoRepo _todoRepo;
    private readonly IReviewsTodoHistoryRepo _todoHistoryRepo;
    private readonly IFlowDefinitionRepo _defRepo;
    private readonly IFlowInstanceRepo _instRepo;
    /// <summary>
    /// Handed to each command's Execute call; this class reads no strings from it directly.
    /// </summary>
    private readonly IStringLocalizer<ReviewsTodoBiz> _localizer;
    private readonly ILogger<ReviewsTodoBiz> _logger;
    public ReviewsTodoBiz(IUserRepo userRepo, IReviewsTodoRepo todoRepo, IReviewsTodoHistoryRepo todoHistoryRepo, IFlowDefinitionRepo defRepo, IFlowInstanceRepo instRepo, IStringLocalizer<ReviewsTodoBiz> localizer, ILogger<ReviewsTodoBiz> logger)
    {
        _userRepo = userRepo;
        _todoRepo = todoRepo;
        _todoHistoryRepo = todoHistoryRepo;
        _defRepo = defRepo;
        _instRepo = instRepo;
        _localizer = localizer;
        _logger = logger;
    }
    public async Task<FSharpResult<ReviewsTodo, IDomainErr>> AddTodoAsync(CmdArgs_AddReviewsTodo cmdargs)
    => await cmdargs.Execute(_localizer).ToTask()
        .SelectMany(todo => _todoRepo.AddAsync(todo, true).WithOkResult<ReviewsTodo, IDomainErr>(todo), (todo, _) => todo);

    /// <summary>
    /// Resolves the owner by account, then the definition, then the instance, and a missing record
    /// becomes an error naming the id it looked for. The owner participant is built from the stored
    /// user's account and name. Title, text, event and time fields are copied unchanged from the
    /// input.
    /// </summary>
    public async Task<FSharpResult<CmdArgs_AddReviewsTodo, IDomainErr>> MapInputToCmdArgsAsync(Input_AddReviewsTodo input)
    => await _userRepo.GetFirstUserByAccountAsync(input.OwnerAccount, false)
        .MapNullableToResult<User, IDomainErr>(() => new DummyErr("404", $"找不到指定的用户(account={input.OwnerAccount})"))
        .SelectMany(user => _defRepo.GetByIdAsync(input.DefinitionId).MapNullableToResult<FlowDefinition, IDomainErr>(() => new DummyErr("404", $"找不到指定的流程定义(id={input.DefinitionId})")), (user, def) => new { user, def })
        .SelectMany(c => _instRepo.GetByIdAsync(input.FlowInstanceId).MapNullableToResult<FlowInstance, IDomainErr>(() => new DummyErr("404", $"找不到指定的流程实例(id={input.FlowInstanceId})")), (c, inst) => new CmdArgs_AddReviewsTodo(
            Definition: c.def,
            FlowInstance: inst,
            Owner: new Participant(c.user.Account, c.user.Name),
            Title: input.Title, Description: input.Description, Link: input.Link,
            FunId: input.FunId, EventId: input.EventId, EventKind: input.EventKind,
            OccurredOn: input.OccurredOn, Note: input.Note
        ));
    public async Task<FSharpResult<ReviewsTodo, IDomainErr>> AddTodoAsync(Input_AddReviewsTodo input)
    => await MapInputToCmdArgsAsync(input).SelectMany(cmdargs => AddTodoAsync(cmdargs), (cmdargs, todo) => todo);

    public async Task<FSharpResult<IList<ReviewsTodo>, IDomainErr>> AddTodosAsync(CmdArgs_AddReviewsTodoList cmdargs)
    => await cmdargs.Execute(_localizer).ToTask()
        .SelectMany(todos => _todoRepo.AddRangeAsync(todos, true).WithOkResult<IList<ReviewsTodo>, IDomainErr>(todos), (todos, _) => todos);

    /// <summary>
    /// Builds one batch for several owners from a flow event. Title, description and link come from
    /// the instance, the fun id comes from the fun, and event id and kind come from the outbox
    /// message. The time is the local clock at the moment of the call, not the message's time, and
    /// the note is empty.
    /// </summary>
    public async Task<FSharpResult<IList<ReviewsTodo>, IDomainErr>> AddTodosAsync(FlowDefinition definition, FlowInstance instance, IFun fun, IList<Participant> owners, OutboxMessage outmsg)
    {
        var cmdargs = new CmdArgs_AddReviewsTodoList(
            Definition: definition,
            FlowInstance: instance,
            Owners: owners,
            Title: instance.Title,
            Description: instance.Description,
            Link: instance.Link,
            FunId: fun.GetIdentifier(),
            EventId: outmsg.EventId.ToString(),
            EventKind: outmsg.EventKind,
            OccurredOn: DateTimeOffset.Now,
            Note: string.Empty
        );
        return await AddTodosAsync(cmdargs);
    }

    public async Task<FSharpResult<ReviewsTodoHistory, IDomainErr>> ProcessAsync(CmdArgs_ProcessReviewsTodo cmdargs)
    => await cmdargs.Execute(_localizer).ToTask()
        .SelectMany(historyItem => _todoHistoryRepo.AddAsync(historyItem, false).WithOkResult<ValueTuple, IDomainErr>(default),
         (historyItem, _1) => new { historyItem, _1 })
        .SelectMany(c => _todoRepo.RemoveAsync(cmdargs.Todo, true).WithOkResult<ValueTuple, IDomainErr>(default), (c, _2) => c.historyItem);

    public async Task<FSharpResult<CmdArgs_ProcessReviewsTodo, IDomainErr>> MapInputToCmdArgsAsync(Input_ProcessReviewsTodo input)
    => await _todoRepo.FindAsync(input.TodoId)
        .MapNullableToResult<ReviewsTodo, IDomainErr>(() => new DummyErr("404", $"找不到指定的待办项目(id={input.TodoId})"))
        .Select(todo => new CmdArgs_ProcessReviewsTodo(todo, Processing: input.Processing));
    public async Task<FSharpResult<ReviewsTodoHistory, IDomainErr>> ProcessAsync(Input_ProcessReviewsTodo input)
    => await MapInputToCmdArgsAsync(input).SelectMany(cmdargs => ProcessAsync(cmdargs), (cmdargs, todo) => todo);

    public async Task<FSharpResult<IList<ReviewsTodoHistory>, IDomainErr>> ProcessAsync(CmdArgs_ProcessReviewsTodoList cmdargs)
    => await cmdargs.Execute(_localizer).ToTask()
        .SelectMany(historyItems => _todoHistoryRepo.AddRangeAsync(historyItems, false).WithOkResult<ValueTuple, IDomainErr>(default),
         (historyItems, _1) => new { historyItems, _1 })
        .SelectMany(c => _todoRepo.RemoveRangeAsync(cmdargs.Todos, true).WithOkResult<ValueTuple, IDomainErr>(default), (c, _2) => c.historyItems);

    public async Task<FSharpResult<IList<ReviewsTodoHistory>, IDomainErr>> ProcessAsync(Input_ProcessReviewsTodoByEventId input)
    {
        var todos = await _todoRepo.ListAllAsync(q => q.Where(i => i.EventId == input.EventId));
        var cmdargs = new CmdArgs_ProcessReviewsTodoList(todos, input.Processing);
        return await ProcessAsync(cmdargs);
    }

    public async Task<FSharpResult<IList<ReviewsTodoHistory>, IDomainErr>> TryProcessTodosAsync(FlowInstance instance, string funId)
    {
        // Derives the event id from the instance for this fun. A null or empty id returns an empty
        // Ok list without touching any repository.
        var eventId = instance.GetReviewsEventId(funId);
        if (string.IsNullOrEmpty(eventId))
        {
            return ZOk(new List<ReviewsTodoHistory>() as IList<ReviewsTodoHistory>);
        }
        return await ProcessAsync(new Input_ProcessReviewsTodoByEventId(eventId, string.Empty));
    }
}
