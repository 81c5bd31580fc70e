using System;

namespace FenbeRen.Reviews.Core;
/// <summary>
/// Positional record, so equality compares every field, including OccurredOn and Note.
/// </summary>
public record Input_AddReviewsTodo(
    string DefinitionId,
    string FlowInstanceId,
    string FunId,
    string OwnerAccount,
    string Title,
    string Description,
    string Link,
    string EventId,
    string EventKind,
    DateTimeOffset OccurredOn,
    string Note);
