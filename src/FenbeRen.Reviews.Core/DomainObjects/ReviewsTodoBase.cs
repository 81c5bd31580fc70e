using System;

namespace FenbeRen.Reviews.Core;

public class ReviewsTodo : ReviewsTodoBase
{
    public ReviewsTodo() { }
}

public class ReviewsTodoHistory : ReviewsTodoBase
{
    public bool IsProcessed { get; set; }
    public DateTimeOffset ProcessedAt { get; set; }

    /// <summary>
    /// something for recording which one processed this todo
    /// </summary>
    public string Processing { get; set; } = string.Empty;


    public bool ManuallyDeleted { get; set; }
    public DateTimeOffset ManuallyDeletedAt { get; set; }

}
