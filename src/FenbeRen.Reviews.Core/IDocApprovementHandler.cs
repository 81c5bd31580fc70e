/*
 * Handler run for an approved review instance. Returning true stops the remaining handlers in the
 * same configured list.
 */
using System.Threading.Tasks;
using FenbeRen.Reviews.Core.Funs;
using FenbeRen.Reviews.Core.Evts;

namespace FenbeRen.Reviews.Core {    
    public interface IDocApprovementHandler
    {
        Task<bool> HandleDocApprovedAsync(ReviewInstanceApproved data);    
    }
}
