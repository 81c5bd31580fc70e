/*
 * Holds the sample data for the example: a reimbursement flow definition as JSON and four seeded
 * users. The definition has two review nodes and two end nodes. Each review node's transitions are
 * chosen by their condition labels, and only dept carries a Roles extra. The users are seeded with
 * the roles that the participant checks in Program.cs rely on.
 */
using FenbeRen.One.Claims;
using FenbeRen.One.Users;

namespace ReviewsExample;

/// <summary>
/// 示例数据。报销审批流程：部门审核（需经理角色）通过后财务审核，财务审核通过则批准；任一节点否决则驳回
/// </summary>
public static class SampleFlow
{
    /// <summary>
    /// FunKind values name the node classes whose kinds ReviewFlowsHostPreRun registers, and the
    /// approved and rejected nodes have no outgoing transitions.
    /// </summary>
    public const string Json = """
    {
      "Id": "reimbursement-v1",
      "Code": "reimbursement",
      "Kind": "审批",
      "DisplayName": "报销审批",
      "Version": 1,
      "Funs": [
        { "FunIdentifier": "dept", "DisplayName": "部门审核", "FunKind": "FenbeRen.Reviews.Core.Funs.ReviewFun", "Extras": { "Roles": [ "经理" ] } },
        { "FunIdentifier": "finance", "DisplayName": "财务审核", "FunKind": "FenbeRen.Reviews.Core.Funs.ReviewFun" },
        { "FunIdentifier": "approved", "DisplayName": "批准", "FunKind": "FenbeRen.Reviews.Core.Funs.ApprovementFun" },
        { "FunIdentifier": "rejected", "DisplayName": "驳回", "FunKind": "FenbeRen.Reviews.Core.Funs.RejectionFun" }
      ],
      "Trans": [
        { "SourceId": "dept", "TargetId": "finance", "Condition": "通过" },
        { "SourceId": "dept", "TargetId": "rejected", "Condition": "否决" },
        { "SourceId": "finance", "TargetId": "approved", "Condition": "通过" },
        { "SourceId": "finance", "TargetId": "rejected", "Condition": "否决" }
      ]
    }
    """;

    /// 用户：张三发起，李四是经理，王五没有角色，赵六是财务
    public static async Task SeedUsersAsync(IUserRepo users)
    {
        foreach (var (account, name, role) in new[] { ("zhangsan", "张三", ""), ("lisi", "李四", "经理"), ("wangwu", "王五", ""), ("zhaoliu", "赵六", "财务") })
        {
            // An empty role string means the user gets no claims; any other role becomes one claim
            // of the standard ClaimTypes.Role type.
            var claims = role == "" ? new List<UserClaim>()
                : new List<UserClaim> { new() { ClaimEntity = new ClaimEntity { ClaimType = System.Security.Claims.ClaimTypes.Role, ClaimValue = role } } };
            await users.AddAsync(new User { Account = account, Name = name, UserClaims = claims }, true);
        }
    }
}
