// 替身：FenbeRen.Zero.Core（应用的基础模块，NuGet 未提供），为本项目编写，只含本项目调用的成员。
using Microsoft.FSharp.Core;

namespace FenbeRen.Zero.Core;

public interface IDomainErr
{
    string Code { get; }
    string Message { get; }
}

public record DummyErr(string Code, string Message) : IDomainErr;

public static class IDomainFShaprExtensions
{
    public static FSharpResult<T, IDomainErr> ZOk<T>(T value) => FSharpResult<T, IDomainErr>.NewOk(value);

    public static FSharpResult<T, IDomainErr> ZErr<T>(IDomainErr err) => FSharpResult<T, IDomainErr>.NewError(err);

    public static async Task<FSharpResult<T, IDomainErr>> ZCheckNotNull<T>(this Task<T?> task, string code, string message)
    {
        var value = await task;
        return value is null ? ZErr<T>(new DummyErr(code, message)) : ZOk(value);
    }

    public static async Task<FSharpResult<T, IDomainErr>> ZOkWith<T>(this Task task, T value)
    {
        await task;
        return ZOk(value);
    }

    public static Task<FSharpResult<T, IDomainErr>> WithOkResult<T>(this Task task, T value) => task.ZOkWith(value);
}

public static class IDomainFShaprObjectExtensions
{
    public static FSharpResult<T, IDomainErr> ZOk<T>(this T value) => IDomainFShaprExtensions.ZOk(value);
}
