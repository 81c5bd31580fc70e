// 替身：FenbeRen.Zero.Core 的仓储（应用的基础模块，NuGet 未提供），为本项目编写。
// MemoryRepository 为内存实现：按键查找；int 类型的 Id 为 0 时，添加时像自增列一样分配下一个编号；
// 变更即时生效（saveNow 仅表示是否立即提交，内存中无须等待）。
namespace FenbeRen.Zero.Core;

public interface IRepository<TKey, T> where T : class
{
    Task<T?> FindAsync(TKey key);
    Task AddAsync(T entity, bool saveNow);
    Task AddRangeAsync(IEnumerable<T> entities, bool saveNow);
    Task RemoveAsync(T entity, bool saveNow);
    Task RemoveRangeAsync(IEnumerable<T> entities, bool saveNow);
    Task<IList<T>> ListAllAsync(Func<IQueryable<T>, IQueryable<T>> query);
    Task SaveChangesAsync();
}

public class MemoryRepository<TKey, T> : IRepository<TKey, T> where T : class
{
    private readonly List<T> _items = new();
    private readonly Func<T, TKey> _keyOf;
    private int _lastId;

    public MemoryRepository(Func<T, TKey> keyOf)
    {
        _keyOf = keyOf;
    }

    public Task<T?> FindAsync(TKey key)
    {
        return Task.FromResult(_items.FirstOrDefault(e => Equals(_keyOf(e), key)));
    }

    public Task AddAsync(T entity, bool saveNow)
    {
        var id = typeof(T).GetProperty("Id");
        if (id?.PropertyType == typeof(int) && (int)id.GetValue(entity)! == 0)
        {
            id.SetValue(entity, ++_lastId);
        }
        _items.Add(entity);
        return Task.CompletedTask;
    }

    public async Task AddRangeAsync(IEnumerable<T> entities, bool saveNow)
    {
        foreach (var e in entities) await AddAsync(e, saveNow);
    }

    public Task RemoveAsync(T entity, bool saveNow)
    {
        _items.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task RemoveRangeAsync(IEnumerable<T> entities, bool saveNow)
    {
        foreach (var e in entities.ToList()) await RemoveAsync(e, saveNow);
    }

    public Task<IList<T>> ListAllAsync(Func<IQueryable<T>, IQueryable<T>> query)
    {
        return Task.FromResult<IList<T>>(query(_items.AsQueryable()).ToList());
    }

    public Task SaveChangesAsync() => Task.CompletedTask;
}
