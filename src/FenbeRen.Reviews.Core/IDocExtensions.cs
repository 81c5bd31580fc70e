/*
 * Implements the document status transitions as in-place changes that return either the document
 * or a "400" error with a localized message showing the current status. The transitions are Draft
 * to Committed, Committed to Approved or Rejected, and any non-final status back to Draft.
 * Deletion is refused once the document is Committed, Approved or Rejected.
 */
namespace FenbeRen.Reviews.Core;

using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Definitions;
using Microsoft.Extensions.Localization;
using FenbeRen.Zero.Core;

public static class IDocExtensions
{
    /// <summary>
    /// A Draft document moves to Removed.
    /// </summary>
    public static FSharpResult<TDoc, IDomainErr> MarkDeleted<TDoc>(this TDoc doc, IStringLocalizer localizer)
        where TDoc : IDoc
    {
        switch (doc.DocStatus)
        {
            case DocStatus d when d == DocStatus.Draft:
                doc.DocStatus = DocStatus.Removed;
                return doc.ZOk();
            // we have not enough info(of the started approvement) to cancel after the creator commits
            case DocStatus c when c == DocStatus.Committed || c == DocStatus.Approved || c == DocStatus.Rejected:
                return IDomainFShaprExtensions.ZErr<TDoc>(new DummyErr("400", localizer["凭证已进审批流程，不可删除（status={0})", doc.DocStatus]));
            // Every other status, including one already Removed, also becomes Removed.
            default:
                doc.DocStatus = DocStatus.Removed;
                return doc.ZOk();
        }
    }

    /// <summary>
    /// Only Draft can be committed, so committing twice fails with status Committed in the message.
    /// </summary>
    public static FSharpResult<TDoc, IDomainErr> Commit<TDoc>(this TDoc doc, IStringLocalizer localizer)
        where TDoc : IDoc
    {
        if (doc.DocStatus != DocStatus.Draft)
        {
            return IDomainFShaprExtensions.ZErr<TDoc>(new DummyErr("400", localizer["凭证非草案状态, 不可提交（status={0})", doc.DocStatus]));
        }
        doc.DocStatus = DocStatus.Committed;
        return doc.ZOk();
    }

    /// <summary>
    /// Approval requires Committed, so a Draft or already Approved document is refused.
    /// </summary>
    public static FSharpResult<TDoc, IDomainErr> Approve<TDoc>(this TDoc doc, IStringLocalizer localizer)
        where TDoc : IDoc
    {
        if (doc.DocStatus != DocStatus.Committed)
        {
            return IDomainFShaprExtensions.ZErr<TDoc>(new DummyErr("400", localizer["凭证非提交状态, 不可批准（status={0})", doc.DocStatus]));
        }
        doc.DocStatus = DocStatus.Approved;
        return doc.ZOk();
    }

    public static FSharpResult<TDoc, IDomainErr> Reject<TDoc>(this TDoc doc, IStringLocalizer localizer)
        where TDoc : IDoc
    {
        if (doc.DocStatus != DocStatus.Committed)
        {
            return IDomainFShaprExtensions.ZErr<TDoc>(new DummyErr("400", localizer["凭证非提交状态, 不可否决（status={0})", doc.DocStatus]));
        }
        doc.DocStatus = DocStatus.Rejected;
        return doc.ZOk();
    }

    /// <summary>
    /// Committed and Removed documents are also put back to Draft; only the final states are
    /// refused.
    /// </summary>
    public static FSharpResult<TDoc, IDomainErr> Draft<TDoc>(this TDoc doc, IStringLocalizer localizer)
        where TDoc : IDoc
    {
        if (doc.DocStatus == DocStatus.Approved || doc.DocStatus == DocStatus.Rejected)
        {
            return IDomainFShaprExtensions.ZErr<TDoc>(new DummyErr("400", localizer["凭证为完结状态, 不可变为草案（status={0})", doc.DocStatus]));
        }
        doc.DocStatus = DocStatus.Draft;
        return doc.ZOk();
    }
}
