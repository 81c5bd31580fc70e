/*
 * Document repository that adds a lookup by document code on top of the generic key-based
 * repository.
 */
using System.Linq.Expressions;

using System.Threading.Tasks;
using FenbeRen.Zero.Core;
using Itminus.FunFlows.Flows;

namespace FenbeRen.Reviews.Core {
    /// <summary>
    /// 代表单据资源的仓储类型的接口
    /// </summary>
    public interface IDocRepo<TKey, TDoc>: IRepository<TKey, TDoc>
    where TDoc: class, IDoc {
        
        Task<TDoc> FindByCodeAsync(string code);

    }

}
