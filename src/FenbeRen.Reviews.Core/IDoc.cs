using FenbeRen.Zero.Core;

namespace FenbeRen.Reviews.Core {
    /// <summary>
    /// Removed is 0, so an unset status reads as Removed, not Draft; reordering changes every
    /// member's number.
    /// </summary>
    public enum DocStatus:uint {
        Removed,
        Draft,
        Committed,
        Approved,
        Rejected,
    }

    /// <summary>
    /// IDoc
    /// </summary>
    public interface IDoc {
        
        /// <summary>
        /// 获取或设置Doc编号
        /// </summary>
        /// <value>The code.</value>
        string Code { get; set; }

        /// <summary>
        /// 获取文档的类型
        /// </summary>
        string DocKind { get; }

        /// <summary>
        /// 获取或设置单据状态
        /// </summary>
        /// <value>The status.</value>
        DocStatus DocStatus { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        string CreatorId {get; set;}

        /// <summary>
        /// 创建人名称
        /// </summary>
        string CreatorName {get; set;}

    }


}
