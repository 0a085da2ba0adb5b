/*
 * No-op logging types. The provider and factory both hand out a FakeLogger whatever the category,
 * and log calls and scopes are dropped.
 */
using Microsoft.Extensions.Logging;

namespace Garsaza.Core;

public class FakeLoggerProvider : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName)
    {
        return new FakeLogger();
    }

    public void Dispose()
    {
    }
}

public class FakeLoggerFactory : ILoggerFactory
{
    public void AddProvider(ILoggerProvider provider)
    {
    }

    public ILogger CreateLogger(string categoryName)
    {
        return new FakeLogger();
    }

    public void Dispose()
    {
    }
}

public class FakeLogger : ILogger
{
    public IDisposable BeginScope<TState>(TState state)
    {
        return new FakeDisposable();
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        // Returning false tells callers that check IsEnabled first to skip building and formatting
        // the message at all.
        return false;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
    }
}

public class FakeDisposable : IDisposable
{
    public void Dispose()
    {
    }
}
