// 替身：Itminus.FunFlows 流程引擎的流程定义（NuGet 未提供），为本项目编写，只含本项目调用的成员。
using Newtonsoft.Json.Linq;

namespace Itminus.FunFlows.Definitions;

public interface ICmdBindFunInput { }

public interface ICmdBindOutput { }

/// 节点描述符：FunKind 指向注册表中的节点类型，Extras 的每一项赋给节点的同名公共属性
public class FunDescriptor
{
    public string FunIdentifier { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string FunKind { get; set; } = string.Empty;
    public IList<ICmdBindFunInput> BindInputCmds { get; set; } = new List<ICmdBindFunInput>();
    public IList<ICmdBindOutput> BindOutputCmds { get; set; } = new List<ICmdBindOutput>();
    public IDictionary<string, JToken> Extras { get; set; } = new Dictionary<string, JToken>();
}

/// 节点间的转移：源节点以 Condition 结束时，转到目标节点
public class FlowTransition
{
    public string SourceId { get; set; } = string.Empty;
    public string TargetId { get; set; } = string.Empty;
    public string? Condition { get; set; }
}

public class FlowDefinition
{
    public string Id { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string Area { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public int Version { get; set; }
    public IList<FunDescriptor> Funs { get; set; } = new List<FunDescriptor>();
    public IList<FlowTransition> Trans { get; set; } = new List<FlowTransition>();

    public FunDescriptor FindFun(string funId)
        => Funs.FirstOrDefault(f => f.FunIdentifier == funId) ?? throw new Exception($"流程定义中不存在节点(FunId={funId})");
}
