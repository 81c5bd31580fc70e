using System.Collections.Immutable;
using Itminus.FunFlows.Flows;
using Itminus.FunFlows.Funs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenbeRen.Reviews.Core.Funs;

#nullable enable
namespace FenbeRen.Reviews.Core;

public static class FlowInstanceExtensions
{
    // 记录凭证种类的扩展属性
    private const string RecordKey_DocKind = "审批流凭证种类";

    // 发起人
    private const string RecordKey_Creator = "发起人";

    // 参与人
    private const string RecordKey_Participants = "参与人";

    // 审核历史
    private const string RecordKey_Histories = "审核历史";

    // 审核结论
    private const string RecordKey_FinalResults = "审核结论";

    // 审核待办事件Id
    public const string RecordKey_EventId = "审核待办事件Id";

    // Set Reviews DocKind
    public static FlowInstance SetReviewsDocKind(this FlowInstance instance, string docKind)
    {
        var jObj = JToken.FromObject(docKind);
        instance.SetAdditionalData<string>(RecordKey_DocKind, jObj);
        return instance;
    }

    // Get Reviews DocKind
    public static string? GetReviewsDocKind(this FlowInstance instance)
        => instance.GetAdditionalData<string>(RecordKey_DocKind);

    // Set Instance Author
    public static FlowInstance SetInstanceAuthor(this FlowInstance instance, Participant author)
    {
        var jObj = JToken.FromObject(author);
        instance.SetAdditionalData<Participant>(RecordKey_Creator, jObj);
        return instance;
    }

    // Get Instance Author
    public static Participant? GetInstanceAuthor(this FlowInstance instance)
        => instance.GetAdditionalData<Participant>(RecordKey_Creator);

    // Set Instance Participants
    public static FlowInstance SetInstanceParticipants(
        this FlowInstance instance,
        IDictionary<string, IList<Participant>> participants)
    {
        var jObj = JToken.FromObject(participants);
        instance.SetAdditionalData<IDictionary<string, IList<Participant>>>(RecordKey_Participants, jObj);
        return instance;
    }

    // Get Instance Participants
    public static IDictionary<string, IList<Participant>> GetInstanceParticipants(this FlowInstance instance)
        => instance.GetAdditionalData<Dictionary<string, IList<Participant>>>(RecordKey_Participants)
            ?? new Dictionary<string, IList<Participant>>();

    // Get FlowInstance Instance candicates
    public static IList<Participant> GetCurrentCandicates(this FlowInstance instance, string funId)
    {
        // Keys are fun ids, compared by plain string equality; the first matching list is
        // returned, and an unknown id or an instance with no participants yields a new empty list.
        foreach (var (kFunId, candicates) in instance.GetInstanceParticipants())
        {
            if (kFunId == funId)
            {
                return candicates;
            }
        }

        return new List<Participant>();
    }

    // Get AdditionalData
    public static TValue? GetAdditionalData<TValue>(this FlowInstance instance, string key, JsonSerializer serializer)
    {
        // Returns default in three cases: the key is absent, the stored token is null, or the
        // token deserializes to null; otherwise the value comes from the given serializer.
        if (!instance.AdditionalData.TryGetValue(key, out var jObj))
        {
            return default;
        }

        if (jObj is null)
        {
            return default;
        }

        var obj = jObj.ToObject<TValue>(serializer);
        if (obj is null)
        {
            return default;
        }

        return obj;
    }

    public static IList<ReviewHistoryItem> GetHistories(this FlowInstance instance)
    {
        // Histories are read with the review serializer settings, while SetHistories writes them
        // with JToken's default serializer.
        var jsonSerializer = DefaultReviewJsonSerializerSettings.JsonSerializer;
        var histories = instance.GetAdditionalData<IList<ReviewHistoryItem>>(RecordKey_Histories, jsonSerializer);
        return histories ?? new List<ReviewHistoryItem>();
    }

    public static FlowInstance AppendHistoryItem(this FlowInstance instance, string funId, ReviewOpinion opinion)
    {
        // The list is rebuilt from the stored token, so adding to it alone would not change the
        // instance; SetHistories must replace the stored token for the new item to persist. With
        // two items stored, the call leaves three.
        var histories = instance.GetHistories();
        histories.Add(new ReviewHistoryItem(funId, opinion));
        instance.SetHistories(histories);
        return instance;
    }

    public static void SetHistories(this FlowInstance instance, IList<ReviewHistoryItem> histories)
    {
        var jObj = JToken.FromObject(histories); // use default json serializer
        instance.SetAdditionalData<IList<ReviewHistoryItem>>(RecordKey_Histories, jObj);
    }

    public static ReviewConclusion? GetConclusion(this FlowInstance instance)
        => instance.GetAdditionalData<ReviewConclusion?>(RecordKey_FinalResults);

    public static FlowInstance SetConclusion(this FlowInstance instance, ReviewConclusion kind)
    {
        var jObj = JToken.FromObject(kind);
        instance.SetAdditionalData<ReviewConclusion>(RecordKey_FinalResults, jObj);
        return instance;
    }

    public static FlowInstance SetReviewsEventId(this FlowInstance instance, string funId, string eventId)
    {
        var jObj = JToken.FromObject(eventId);
        // The event id is kept in the result of step funId rather than in AdditionalData, so each
        // step holds its own id and reading one step never returns another step's id.
        instance.SetStepResult(funId, RecordKey_EventId, jObj);
        return instance;
    }

    public static string? GetReviewsEventId(this FlowInstance instance, string funId)
    {
        var result = instance.GetStepResult(funId, RecordKey_EventId);
        // Null when the step has no result under this key.
        return result?.ToObject<string>();
    }
}
