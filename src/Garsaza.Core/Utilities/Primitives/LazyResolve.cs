/*
 * A Lazy<T> that resolves T from the MvvmCross container on first Value access, so T only needs to
 * be registered by then.
 */
using MvvmCross;

namespace Garsaza.Core.Utilities.Primitives;

public class LazyResolve<T> : Lazy<T>
    where T : class
{
    public LazyResolve()
        : base(ValueResolver)
    {
    }

    private static T ValueResolver()
    {
        return Mvx.IoCProvider!.Resolve<T>();
    }
}
