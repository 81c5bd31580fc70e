// 替身：Itminus.FSharpExtensions（NuGet 未提供），为本项目编写，只含本项目调用的成员。
// 以 LINQ 查询语法组合 Task<FSharpResult<T,E>>：一旦出现 Error，后续步骤不再执行。
using Microsoft.FSharp.Core;

namespace Itminus.FSharpExtensions;

public static class FSharpResultFactory
{
    public static FSharpResult<T, E> ToOkResult<T, E>(T value) => FSharpResult<T, E>.NewOk(value);

    public static async Task<FSharpResult<T, E>> ToOkResult<T, E>(Task<T> task) => FSharpResult<T, E>.NewOk(await task);

    public static FSharpResult<T, E> ToErrResult<T, E>(E error) => FSharpResult<T, E>.NewError(error);
}

public static class FSharpResultExtensions
{
    public static Task<FSharpResult<T, E>> ToTask<T, E>(this FSharpResult<T, E> result) => Task.FromResult(result);

    public static async Task<FSharpResult<U, E>> Select<T, U, E>(this Task<FSharpResult<T, E>> source, Func<T, U> selector)
    {
        var r = await source;
        return r.IsOk ? FSharpResult<U, E>.NewOk(selector(r.ResultValue)) : FSharpResult<U, E>.NewError(r.ErrorValue);
    }

    public static async Task<FSharpResult<V, E>> SelectMany<T, U, V, E>(this Task<FSharpResult<T, E>> source,
        Func<T, Task<FSharpResult<U, E>>> binder, Func<T, U, V> projector)
    {
        var r = await source;
        if (r.IsError)
        {
            return FSharpResult<V, E>.NewError(r.ErrorValue);
        }
        var u = await binder(r.ResultValue);
        return u.IsOk ? FSharpResult<V, E>.NewOk(projector(r.ResultValue, u.ResultValue)) : FSharpResult<V, E>.NewError(u.ErrorValue);
    }

    public static async Task<FSharpResult<T, E2>> SelectError<T, E1, E2>(this Task<FSharpResult<T, E1>> source, Func<E1, E2> selector)
    {
        var r = await source;
        return r.IsOk ? FSharpResult<T, E2>.NewOk(r.ResultValue) : FSharpResult<T, E2>.NewError(selector(r.ErrorValue));
    }

    public static async Task<FSharpResult<T, E>> WithOkResult<T, E>(this Task task, T value)
    {
        await task;
        return FSharpResult<T, E>.NewOk(value);
    }

    public static async Task<FSharpResult<T, E>> MapNullableToResult<T, E>(this Task<T?> task, Func<E> onNull)
    {
        var value = await task;
        return value is null ? FSharpResult<T, E>.NewError(onNull()) : FSharpResult<T, E>.NewOk(value);
    }

    public static FSharpResult<bool, E> MustFalse<E>(this bool value, E error)
        => value ? FSharpResult<bool, E>.NewError(error) : FSharpResult<bool, E>.NewOk(value);
}
