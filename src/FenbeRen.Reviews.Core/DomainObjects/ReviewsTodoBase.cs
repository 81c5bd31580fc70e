using System;

namespace FenbeRen.Reviews.Core;

public class ReviewsTodo : ReviewsTodoBase
{
    public ReviewsTodo() { }
}

public class ReviewsTodoHistory : ReviewsTodoBase
{
    public bool IsProcessed { get; set; }
    /// <summary>
    /// Left at DateTimeOffset.MinValue for records that were removed rather than processed.
    /// </summary>
    public DateTimeOffset ProcessedAt { get; set; }

    /// <summary>
    /// something for recording which one processed this todo
    /// </summary>
    public string Processing { get; set; } = string.Empty;


    public bool ManuallyDeleted { get; set; }
    /// <summary>
    /// Left at DateTimeOffset.MinValue unless ManuallyDeleted is true.
    /// </summary>
    public DateTimeOffset ManuallyDeletedAt { get; set; }

}

/// <summary>
/// 审核待办（及其历史）的公共属性
/// </summary>
public abstract class ReviewsTodoBase
{
    public int Id { get; set; }

    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Link { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;

    public string FunId { get; set; } = string.Empty;
    public string EventId { get; set; } = string.Empty;
    public string EventKind { get; set; } = string.Empty;
    public DateTimeOffset OccurredOn { get; set; }

    // owner
    public string OwnerId { get; set; } = string.Empty;
    public string OwnerName { get; set; } = string.Empty;

    // flow definition
    public string FlowDefinitionArea { get; set; } = string.Empty;
    public string FlowDefinitionKind { get; set; } = string.Empty;
    public string FlowDefinitionId { get; set; } = string.Empty;
    public string FlowDefinitionCode { get; set; } = string.Empty;
    public string FlowDefinitionName { get; set; } = string.Empty;
    public int FlowDefinitionVersion { get; set; }

    // flow instance
    public string FlowInstanceId { get; set; } = string.Empty;
    public string FlowInstanceCode { get; set; } = string.Empty;
    public DateTimeOffset FlowInstanceCreatedAt { get; set; }
    public string? FlowInstanceAuthorId { get; set; }
    public string? FlowInstanceAuthorName { get; set; }
}
