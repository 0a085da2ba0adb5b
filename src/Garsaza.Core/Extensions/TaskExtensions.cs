namespace Garsaza.Core.Extensions;

/// <summary>
/// Forget neither waits for the task nor changes how it runs. It only lets a call site discard a
/// task explicitly.
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// Marks a task as intentionally not awaited (fire-and-forget).
    /// </summary>
    public static void Forget(this Task task) => task.ConfigureAwait(false);
}
