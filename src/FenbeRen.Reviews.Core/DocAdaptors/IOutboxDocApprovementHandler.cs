using FenbeRen.Outbox.Core;

namespace FenbeRen.Reviews.Core.DocAdaptors {
    /// <summary>
    /// 发件箱处理器：审批流批准后，交由单据种类对应的 IDocApprovementHandler 处理
    /// </summary>
    public interface IOutboxDocApprovementHandler: IOutboxMessageHandler
    {
    }
}
