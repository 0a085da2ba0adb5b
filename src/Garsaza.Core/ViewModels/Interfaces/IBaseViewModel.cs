/*
 * Base view-model contract: a loading flag, a method to switch it, and the shared services.
 */
namespace Garsaza.Core.ViewModels.Interfaces;

public interface IBaseViewModel : IViewModelServicesProvider
{
    bool IsLoading { get; set; }

    void SwitchLoadingState(bool isLoading);
}
