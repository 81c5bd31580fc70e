// 替身：FenbeRen.Outbox.Core（应用的发件箱模块，NuGet 未提供），为本项目编写，只含本项目调用的成员。
// PostAsync 记录消息（新的 EventId），并交给宿主唯一的 IComponentOutMessageHandler 上添加的每个处理器，
// 处理器从调用方的 DI 作用域中解析。
using FenbeRen.Zero.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;

namespace FenbeRen.Outbox.Core;

public class OutboxMessage
{
    public Guid EventId { get; set; }
    public string EventKind { get; set; } = string.Empty;
    public JToken Data { get; set; } = JValue.CreateNull();
}

public interface IOutboxMessageHandler
{
    Task InvokeAsync(IServiceProvider sp, OutboxMessage msg);
}

public interface IComponentOutMessageHandler
{
    void AddHandler<T>() where T : IOutboxMessageHandler;
}

public class ComponentOutMessageHandler : IComponentOutMessageHandler
{
    public IList<Type> HandlerTypes { get; } = new List<Type>();

    public void AddHandler<T>() where T : IOutboxMessageHandler => HandlerTypes.Add(typeof(T));
}

public interface IOutboxBiz
{
    Task<FSharpResult<OutboxMessage, IDomainErr>> PostAsync(string eventKind, object data);
}

public class OutboxBiz : IOutboxBiz
{
    private readonly IServiceProvider _sp;
    private readonly ComponentOutMessageHandler _component;
    private readonly IRepository<Guid, OutboxMessage> _messages;

    public OutboxBiz(IServiceProvider sp, ComponentOutMessageHandler component, IRepository<Guid, OutboxMessage> messages)
    {
        _sp = sp;
        _component = component;
        _messages = messages;
    }

    public async Task<FSharpResult<OutboxMessage, IDomainErr>> PostAsync(string eventKind, object data)
    {
        var msg = new OutboxMessage { EventId = Guid.NewGuid(), EventKind = eventKind, Data = JToken.FromObject(data) };
        await _messages.AddAsync(msg, true);
        foreach (var type in _component.HandlerTypes)
        {
            var handler = (IOutboxMessageHandler)_sp.GetRequiredService(type);
            await handler.InvokeAsync(_sp, msg);
        }
        return IDomainFShaprExtensions.ZOk(msg);
    }
}

public static class OutboxServiceCollectionExtensions
{
    /// 注册发件箱，返回宿主唯一的 IComponentOutMessageHandler，以添加处理器
    public static IComponentOutMessageHandler AddOutboxCore(this IServiceCollection services)
    {
        var component = new ComponentOutMessageHandler();
        services.AddSingleton(component);
        services.AddSingleton<IRepository<Guid, OutboxMessage>>(new MemoryRepository<Guid, OutboxMessage>(m => m.EventId));
        services.AddScoped<IOutboxBiz, OutboxBiz>();
        return component;
    }
}
