/*
 * Gives a view model access to its IViewModelServices bundle.
 */
namespace Garsaza.Core.ViewModels.Interfaces;

public interface IViewModelServicesProvider
{
    IViewModelServices Services { get; }
}
