namespace FenbeRen.Reviews.Core.Funs
{
    /// <summary>
    /// 流程参与人（发起人、审批人）
    /// </summary>
    public record Participant(string UserId, string UserName);
}
