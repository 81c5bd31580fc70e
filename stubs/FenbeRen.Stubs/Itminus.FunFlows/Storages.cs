// 替身：Itminus.FunFlows 流程引擎的存储、序列化、注册表与标注（NuGet 未提供），为本项目编写，只含本项目调用的成员。
// 一个内存存储同时提供 IFlowDefinitionRepo 与 IFlowDefinitionRepoEx。
using FenbeRen.Zero.Core;
using Itminus.FunFlows.Abstractions;
using Itminus.FunFlows.Definitions;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Infra;
using Itminus.FunFlows.Storages;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Itminus.FunFlows.Utils
{
    /// 标注节点的输入属性
    [AttributeUsage(AttributeTargets.Property)]
    public class InputAttribute : Attribute { }
}

namespace Itminus.FunFlows.Abstractions
{
    /// 节点注册表：FunKind -> 节点类型
    public class FunRegistry
    {
        private readonly Dictionary<string, Type> _funs = new();

        public void Register(string funKind, Type funType) => _funs[funKind] = funType;

        public Type GetFunType(string funKind)
            => _funs.TryGetValue(funKind, out var type) ? type : throw new Exception($"未注册的节点类型(FunKind={funKind})");
    }
}

namespace Itminus.FunFlows.Storages
{
    public interface IFlowDefinitionRepo
    {
        Task<FlowDefinition?> GetByIdAsync(string id);
    }

    public interface IFlowInstanceRepo
    {
        Task<FlowInstance?> GetByIdAsync(string id);

        /// 保存实例（已有同 Id 的实例时替换之）
        Task AddInstanceAsync(FlowInstance instance);
    }

    public class MemoryFlowInstanceStore : MemoryRepository<string, FlowInstance>, IFlowInstanceRepo
    {
        public MemoryFlowInstanceStore() : base(i => i.Id) { }

        public Task<FlowInstance?> GetByIdAsync(string id) => FindAsync(id);

        public async Task AddInstanceAsync(FlowInstance instance)
        {
            if (await FindAsync(instance.Id) is { } old)
            {
                await RemoveAsync(old, true);
            }
            await AddAsync(instance, true);
        }
    }
}

namespace Itminus.FunFlows.Infra
{
    public interface IFlowDefinitionSerde
    {
        FlowDefinition? Deserialize(JsonReader reader, string name);
    }

    public class JsonFlowDefinitionSerde : IFlowDefinitionSerde
    {
        public FlowDefinition? Deserialize(JsonReader reader, string name) => JsonSerializer.CreateDefault().Deserialize<FlowDefinition>(reader);
    }

    public interface IFlowDefinitionRepoEx : IRepository<string, FlowDefinition>
    {
        Task<FlowDefinition?> FindByCodeAsync(string code);
    }

    public class MemoryFlowDefinitionStore : MemoryRepository<string, FlowDefinition>, IFlowDefinitionRepo, IFlowDefinitionRepoEx
    {
        public MemoryFlowDefinitionStore() : base(d => d.Id) { }

        public Task<FlowDefinition?> GetByIdAsync(string id) => FindAsync(id);

        public async Task<FlowDefinition?> FindByCodeAsync(string code) => (await ListAllAsync(q => q.Where(d => d.Code == code))).FirstOrDefault();
    }
}

namespace Itminus.FunFlows
{
    public static class FunFlowsServiceCollectionExtensions
    {
        /// 注册流程引擎：注册表、内存存储、序列化、工厂与运行器
        public static IServiceCollection AddFunFlows(this IServiceCollection services)
        {
            var definitions = new MemoryFlowDefinitionStore();
            services.AddSingleton<FunRegistry>();
            services.AddSingleton<IFlowDefinitionRepo>(definitions);
            services.AddSingleton<IFlowDefinitionRepoEx>(definitions);
            services.AddSingleton<IFlowInstanceRepo, MemoryFlowInstanceStore>();
            services.AddSingleton<IFlowDefinitionSerde, JsonFlowDefinitionSerde>();
            services.AddSingleton<IFlowFactory, FlowFactory>();
            services.AddSingleton<IFlowInvoker, FlowInvoker>();
            return services;
        }
    }
}
