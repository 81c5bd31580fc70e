/*
 * Models a reviewer's opinion as one of three closed subtypes, each fixing its own Kind, with
 * shared reviewer, time and comment fields. FromSignalValue turns a JSON signal into the matching
 * subtype by reading its Kind field first. The Match and MatchAsync extensions let callers branch
 * on the runtime subtype with one function per case. ReviewHistoryItem pairs an opinion with a fun
 * id.
 */
using System;
using System.Threading.Tasks;
using Itminus.FSharpExtensions;
using Itminus.FunFlows.Utils;
using Newtonsoft.Json.Linq;

namespace FenbeRen.Reviews.Core.Funs
{
    public enum ReviewKinds
    {
        Pass,
        Fail,
        Return
    }

    /// <summary>
    /// the opinion which given by a reviewer
    /// </summary>
    public abstract class ReviewOpinion
    {
        public virtual string ReviewerId {get;set;} = String.Empty;
        public virtual string ReviewerName {get;set;} = String.Empty;
        public virtual DateTimeOffset ReviewedAt { get; set; }
        public virtual string Comment {get;set;} = String.Empty;
        public abstract ReviewKinds Kind {get;}

        public static ReviewOpinion FromSignalValue(JToken jtoken)
        {
            // The Kind field alone decides the subtype, so a token without it cannot be mapped and
            // is rejected instead of being given a default.
            var kindJToken = jtoken.SelectToken("Kind");
            if (kindJToken == null)
            {
                throw new Exception("Token中不含有Kind字段");
            }
            var kind  = kindJToken.ToObject<ReviewKinds>();
            // The whole token, not just Kind, is deserialized into the chosen subtype. Each
            // subtype computes Kind, so the JSON value only picks the type. A value that converts
            // to a kind outside the three members reaches the throwing arm.
            return kind switch
            {
                ReviewKinds.Pass => jtoken.ToObject<Pass>(),
                ReviewKinds.Fail => jtoken.ToObject<Fail>(),
                ReviewKinds.Return => jtoken.ToObject<Return>(),
                _ => throw new NotImplementedException($"未知的{nameof(ReviewOpinion)}类型：{kind}")
            };
        }

        public class Pass : ReviewOpinion
        {
            public override ReviewKinds Kind => ReviewKinds.Pass;
        }

        public class Fail : ReviewOpinion
        {
            public override ReviewKinds Kind => ReviewKinds.Fail;
        }

        public class Return : ReviewOpinion
        {
            public override ReviewKinds Kind => ReviewKinds.Return;
            public string FunId { get; set; }
        }
    }

    public record ReviewHistoryItem(string FunId, ReviewOpinion Opinion);

    public static class ReviewOpionExtensions
    {
        public static T Match<T>(this ReviewOpinion opinion,
            Func<ReviewOpinion.Pass, T> mapPass,
            Func<ReviewOpinion.Fail, T> mapFail,
            Func<ReviewOpinion.Return, T> mapReturn
        )
        {
            // Dispatches on the runtime subtype, so an opinion of any other subclass of
            // ReviewOpinion throws instead of returning a default.
            return opinion switch
            {
                ReviewOpinion.Pass p => mapPass(p),
                ReviewOpinion.Fail f => mapFail(f),
                ReviewOpinion.Return r => mapReturn(r),
                _ => throw new NotImplementedException("未知的ReviewOpinion类型：" + opinion.GetType().Name),
            };
        }

        public static async Task<T> MatchAsync<T>(this ReviewOpinion opinion,
            Func<ReviewOpinion.Pass, Task<T>> mapPass,
            Func<ReviewOpinion.Fail, Task<T>> mapFail,
            Func<ReviewOpinion.Return, Task<T>> mapReturn
        )
        {
            // Same dispatch as Match, but only the chosen function is called and awaited, so the
            // other branches never start a task.
            return opinion switch
            {
                ReviewOpinion.Pass p => await mapPass(p),
                ReviewOpinion.Fail f => await mapFail(f),
                ReviewOpinion.Return r => await mapReturn(r),
                _ => throw new NotImplementedException("未知的ReviewOpinion类型：" + opinion.GetType().Name),
            };
        }
    }
}
