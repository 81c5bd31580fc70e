/*
 * Drives a document through its review lifecycle and persists each step. Each async operation
 * first applies a status change from IDocExtensions, then saves through the repo; committing also
 * submits a review flow through the commit adaptor. Every code-based overload loads the document
 * first and then reuses the document-based overload. The extension class registers the outbox
 * handler for doc approvements.
 */
namespace FenbeRen.Reviews.Core;

using Microsoft.Extensions.Localization;

/// 凭证审核实现
public static class ComponentOutMessageHandler_ReviewsExtensions
{
    /// <summary>
    /// Returns the same handler so registrations can be chained.
    /// </summary>
    public static Outbox.Core.IComponentOutMessageHandler AddDocApprovementHandler(
        this Outbox.Core.IComponentOutMessageHandler handler
    )
    {
        handler.AddHandler<DocAdaptors.IOutboxDocApprovementHandler>();
        return handler;
    }
}

public class DocBase : IDoc
{
    /// <summary>
    /// Defaults to the runtime type name, so a subclass named Foo reports "Foo"; CommitAsync sends
    /// this value as the doc kind.
    /// </summary>
    public virtual string DocKind => GetType().Name;

    public string Code { get; set; } = String.Empty;
    public DocStatus DocStatus { get; set; } = DocStatus.Draft;

    public string CreatorId { get; set; } = string.Empty;
    public string CreatorName { get; set; } = string.Empty;
}

public abstract class DocBizBase<TKey, TDoc> : IDocBizBase<TDoc>
    where TDoc : class, IDoc
{
    protected readonly IDocRepo<TKey, TDoc> _docRepo;
    protected readonly IDocCommitAdaptor _docCommitAdaptor;
    protected readonly IStringLocalizer<DocBizBase<TKey, TDoc>> _localizer;

    protected DocBizBase(
        IDocRepo<TKey, TDoc> docRepo,
        IStringLocalizer<DocBizBase<TKey, TDoc>> localizer,
        IDocCommitAdaptor docCommitAdaptor
    )
    {
        _docRepo = docRepo;
        _localizer = localizer;
        _docCommitAdaptor = docCommitAdaptor;
    }

    /// <summary>
    /// When no document matches the code, this yields error "404" naming the code, and callers'
    /// chains stop there.
    /// </summary>
    protected virtual async Task<FSharpResult<TDoc, IDomainErr>> MapDocCodeToDocAsync(string docCode)
    {
        return await _docRepo.FindByCodeAsync(docCode)
            .ZCheckNotNull("404", $"找不到指定的凭证(Code={docCode})")
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> MarkDeletedAsync(TDoc doc)
    {
        var unit = new ValueTuple();
        // The status change happens in memory first, and SaveChangesAsync persists it; the result
        // selector keeps the document rather than the save's value.
        return await doc.MarkDeleted(_localizer)
            .ToTask()
            .SelectMany(nw => _docRepo.SaveChangesAsync().ZOkWith(unit), (nw, _) => nw)
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> MarkDeletedAsync(string docCode)
    {
        return await MapDocCodeToDocAsync(docCode)
            .SelectMany(nw => MarkDeletedAsync(nw), (nw, exec) => nw)
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> CommitAsync(TDoc doc)
    {
        var unit = new ValueTuple();
        // The order is commit status, then save, then submit the review flow with the document's
        // kind, code and creator. By the time the submission runs, the Committed status has
        // already been saved.
        return await doc.Commit(_localizer)
            .ToTask()
            .SelectMany(nw => _docRepo.SaveChangesAsync().ZOkWith(unit), (nw, c) => new { nw, c })
            .SelectMany(c => _docCommitAdaptor.SubmitReviewsFlowAsync(doc.DocKind, doc.Code, doc.CreatorId, doc.CreatorName), (c, records) => c.nw)
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> CommitAsync(string docCode)
    {
        return await MapDocCodeToDocAsync(docCode)
            .SelectMany(nw => CommitAsync(nw), (nw, exec) => nw)
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> ApproveAsync(TDoc doc)
    {
        // Approve, Reject and Draft share one shape: a status transition, then a save, then the
        // document is returned.
        return await doc.Approve(_localizer)
            .ToTask()
            .SelectMany(nw => _docRepo.SaveChangesAsync().WithOkResult(nw), (nw, _) => nw)
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> ApproveAsync(string docCode)
    {
        return await MapDocCodeToDocAsync(docCode)
            .SelectMany(nw => ApproveAsync(nw), (nw, exec) => nw)
            ;
    }

    /// <summary>
    /// Rejection is only allowed from Committed, and that rule is enforced by the Reject extension.
    /// </summary>
    public virtual async Task<FSharpResult<TDoc, IDomainErr>> RejectAsync(TDoc doc)
    {
        return await doc.Reject(_localizer)
            .ToTask()
            .SelectMany(nw => _docRepo.SaveChangesAsync().WithOkResult(nw), (nw, _) => nw)
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> RejectAsync(string docCode)
    {
        return await MapDocCodeToDocAsync(docCode)
            .SelectMany(nw => RejectAsync(nw), (nw, exec) => nw)
            ;
    }

    /// <summary>
    /// Any status except Approved or Rejected can be reset to Draft and saved.
    /// </summary>
    public virtual async Task<FSharpResult<TDoc, IDomainErr>> DraftAsync(TDoc doc)
    {
        return await doc.Draft(_localizer)
            .ToTask()
            .SelectMany(nw => _docRepo.SaveChangesAsync().WithOkResult(nw), (nw, _) => nw)
            ;
    }

    public virtual async Task<FSharpResult<TDoc, IDomainErr>> DraftAsync(string docCode)
    {
        return await MapDocCodeToDocAsync(docCode)
            .SelectMany(nw => DraftAsync(nw), (nw, exec) => nw)
            ;
    }
}
