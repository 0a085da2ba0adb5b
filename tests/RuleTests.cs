/*
 * Tests MainViewModel and BoolToVisibleConverter without the app process. Vm builds an MvvmCross
 * container where one Fake serves as both session manager and dialog processor, so tests read
 * shown dialogs and the logout count from it.
 */
using System.Globalization;
using System.Net;
using Android.Views;
using Garsaza.Core.Models.AlertDialog;
using Garsaza.Core.Primitives;
using Garsaza.Core.Primitives.Interfaces;
using Garsaza.Core.Services.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.ViewModels.Main;
using Garsaza.DTO.Auth;
using Garsaza.Droid.ValueConverters;
using Garsaza.Net.JsonRPC;
using Garsaza.SharedNetwork.Utilities.Logging;
using MvvmCross.Converters;
using MvvmCross.IoC;

namespace Garsaza.Tests;

public class RuleTests
{
    sealed class Fake : ISessionManager, IAlertDialogProcessor
    {
        public readonly List<AlertDialogMessage> Shown = new();
        public int Logouts;
        public ISessionInfo Current { get; } = new SessionInfo("http://s", "db", "u", new CookieCollection());
        public Task<string[]> GetDatabaseListAsync(string s) => null;
        public Task<JRPCResponse<AuthResponseDTO>> TryLoginAsync(string s, string d, string l, string p) => null;
        public Task Logout() { Logouts++; return Task.CompletedTask; }
        public void UpdateCookie(CookieCollection c) { }
        public void Show(AlertDialogMessage m) => Shown.Add(m);
    }

    readonly Fake fake = new();

    MainViewModel Vm()
    {
        var p = MvxIoCProvider.Initialize();
        p.RegisterSingleton<ISessionManager>(fake);
        p.RegisterSingleton<IAlertDialogProcessor>(fake);
        p.ConstructAndRegisterSingleton<ILoggingProcessor, LoggingProcessor>();
        return p.Resolve<MainViewModel>();
    }

    [Fact]
    public void CheckUrl_ShowsAddressAndCookies()
    {
        var vm = Vm();
        vm.CurrentUrl = "http://s/web/x";
        vm.CurrentCookies = "a=1; b=2";
        vm.CheckUrlCommand.Execute(null);
        // Single also proves exactly one dialog: its title is the address and its message the
        // cookie string.
        Assert.Equal(("http://s/web/x", "a=1; b=2"), (fake.Shown.Single().Title, fake.Shown[0].Message));
    }

    [Theory]
    [InlineData("http://s/web/login", 1)]
    [InlineData("http://s/web/login/", 1)]
    [InlineData("http://s/web", 0)]
    [InlineData("http://s/web/login/x", 0)]
    [InlineData("not a url", 0)]
    public void LoginAddress_LogsOut(string url, int logouts)
    {
        Vm().CurrentUrl = url;
        Assert.Equal(logouts, fake.Logouts);
    }

    [Theory]
    [InlineData(true, 2, ViewStates.Invisible)]
    [InlineData(false, 2, ViewStates.Visible)]
    [InlineData(true, 1, ViewStates.Gone)]
    [InlineData(false, 1, ViewStates.Visible)]
    [InlineData(true, 0, ViewStates.Visible)]
    [InlineData(false, 0, ViewStates.Gone)]
    public void BoolToVisible_Converts(bool value, int parameter, ViewStates expected)
    {
        // Parameter 2 gives an explicit pair (true gives Invisible, false gives Visible); false
        // inverts the default (true gives Gone); null keeps it (true gives Visible, false gives
        // Gone).
        object p = parameter switch { 2 => new BoolToVisibleConverter.Parameter(ViewStates.Invisible, ViewStates.Visible), 1 => false, _ => null };
        // The cast calls Convert through the MvvmCross interface, as bindings do.
        Assert.Equal(expected, ((IMvxValueConverter)new BoolToVisibleConverter()).Convert(value, typeof(ViewStates), p, CultureInfo.InvariantCulture));
    }
}
