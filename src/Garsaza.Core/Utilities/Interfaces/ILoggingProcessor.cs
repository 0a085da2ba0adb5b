/*
 * Takes log entries, such as the navigation choices GlobalNavigationService records.
 */
using Garsaza.Core.Utilities.Primitives;

namespace Garsaza.Core.Utilities.Interfaces;

public interface ILoggingProcessor
{
    void Log(LogModel model);
}
