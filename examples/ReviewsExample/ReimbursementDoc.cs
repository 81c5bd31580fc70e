/*
 * Defines the reimbursement document and the pieces the review flow needs for it: an in-memory
 * repository keyed by document code, a business class that takes all its behaviour from
 * DocBizBase, and an approval handler. When an approved event arrives, the handler approves the
 * document whose code equals the event's instance code.
 */
using FenbeRen.Reviews.Core;
using FenbeRen.Reviews.Core.Evts;
using FenbeRen.Zero.Core;
using Microsoft.Extensions.Localization;

namespace ReviewsExample;

/// <summary>
/// 报销单
/// </summary>
public class ReimbursementDoc : DocBase { }

public class MemoryReimbursementDocRepo : MemoryRepository<string, ReimbursementDoc>, IDocRepo<string, ReimbursementDoc>
{
    /// <summary>
    /// Uses Code as the key, so FindAsync(code) and the base AddAsync both work on document codes.
    /// </summary>
    public MemoryReimbursementDocRepo() : base(d => d.Code) { }

    public Task<ReimbursementDoc> FindByCodeAsync(string code) => FindAsync(code)!;
}

public class ReimbursementDocBiz : DocBizBase<string, ReimbursementDoc>
{
    public ReimbursementDocBiz(
        IDocRepo<string, ReimbursementDoc> docRepo,
        IStringLocalizer<DocBizBase<string, ReimbursementDoc>> localizer,
        IDocCommitAdaptor docCommitAdaptor
    ) : base(docRepo, localizer, docCommitAdaptor) { }
}

/// <summary>
/// 审批流批准后，批准其编码所指的报销单
/// </summary>
public class ReimbursementApprovementHandler : IDocApprovementHandler
{
    private readonly ReimbursementDocBiz _docBiz;

    public ReimbursementApprovementHandler(ReimbursementDocBiz docBiz)
    {
        _docBiz = docBiz;
    }

    public async Task<bool> HandleDocApprovedAsync(ReviewInstanceApproved data)
        => (await _docBiz.ApproveAsync(data.InstanceCode)).IsOk;
}
