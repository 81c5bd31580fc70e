// 替身：FenbeRen.One.Users / FenbeRen.One.Claims（应用的用户与声明模块，NuGet 未提供），为本项目编写。
// 用户及其角色声明；IUserRepo 的内存实现由宿主填充。
using FenbeRen.One.Claims;
using FenbeRen.Zero.Core;

namespace FenbeRen.One.Claims
{
    public class ClaimEntity
    {
        public string ClaimType { get; set; } = string.Empty;
        public string ClaimValue { get; set; } = string.Empty;
    }
}

namespace FenbeRen.One.Users
{
    public class UserClaim
    {
        public ClaimEntity? ClaimEntity { get; set; }
    }

    public class User
    {
        public string Account { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public IList<UserClaim> UserClaims { get; set; } = new List<UserClaim>();
    }

    public interface IUserRepo : IRepository<string, User>
    {
        Task<User?> GetFirstUserByAccountAsync(string account, bool tracking);
        Task<User?> LoadUserWithClaimsAsync(string account);
    }

    public class MemoryUserRepo : MemoryRepository<string, User>, IUserRepo
    {
        public MemoryUserRepo() : base(u => u.Account) { }

        public Task<User?> GetFirstUserByAccountAsync(string account, bool tracking) => FindAsync(account);

        public Task<User?> LoadUserWithClaimsAsync(string account) => FindAsync(account);
    }
}
