namespace Garsaza.Core.Primitives;

/// <summary>
/// Вид диалогового окна
/// </summary>
public enum AlertStyle
{
    /// <summary>
    /// Оповещение
    /// </summary>
    Alert,    

    /// <summary>
    /// Визуальный лист действий
    /// </summary>
    ActionSheet
}
