/*
 * Document status operations: delete, commit, approve, reject and return to draft. Each is offered
 * both by document code and by document instance, and each returns either the resulting document
 * or a domain error. TDoc must be a reference type implementing IDoc.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using FenbeRen.Zero.Core;
using FenbeRen.Reviews.Core;
using Itminus.FunFlows.Flows;

namespace FenbeRen.Reviews.Core 
{
    /// <summary>
    /// 单据类型的业务实体的基类接口
    /// </summary>
    public interface IDocBizBase<TDoc>
    where TDoc: class, IDoc {
        
        #region 单据状态流转

        /// <summary>
        /// 将单据状态转换为已删除
        /// </summary>
        Task<FSharpResult<TDoc, IDomainErr>> MarkDeletedAsync(TDoc doc);

        /// <summary>
        /// The string overloads identify the document by its code rather than taking an already
        /// loaded instance.
        /// </summary>
        Task<FSharpResult<TDoc, IDomainErr>> MarkDeletedAsync(string docCode);

        #endregion

        #region 提交

        Task<FSharpResult<TDoc, IDomainErr>> CommitAsync(string docCode);

        Task<FSharpResult<TDoc, IDomainErr>> CommitAsync(TDoc doc);

        #endregion

        #region 审批相关操作

        Task<FSharpResult<TDoc, IDomainErr>> ApproveAsync(string docCode);

        Task<FSharpResult<TDoc, IDomainErr>> ApproveAsync(TDoc doc);

        Task<FSharpResult<TDoc, IDomainErr>> RejectAsync(string docCode);

        Task<FSharpResult<TDoc, IDomainErr>> RejectAsync(TDoc doc);

        #endregion

        Task<FSharpResult<TDoc, IDomainErr>> DraftAsync(string docCode);

        Task<FSharpResult<TDoc, IDomainErr>> DraftAsync(TDoc doc);
        

    }

}
