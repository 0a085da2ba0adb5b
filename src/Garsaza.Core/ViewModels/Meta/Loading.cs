/*
 * Turns a view model's loading state on when constructed and off when disposed, so a using block
 * brackets the work.
 */
using Garsaza.Core.ViewModels.Interfaces;

namespace Garsaza.Core.ViewModels.Meta;

public sealed class Loading : IDisposable
{
    private readonly IBaseViewModel _viewModel;

    public Loading(IBaseViewModel viewModel)
    {
        _viewModel = viewModel;
        _viewModel.SwitchLoadingState(true);
    }

    public void Dispose() => _viewModel.SwitchLoadingState(false);
}
