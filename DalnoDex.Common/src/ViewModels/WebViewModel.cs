/*
 * Gives a web view its start URL and a MenuHost, and re-raises each MenuHost event as an event of
 * its own with the same arguments. The Error action raises ErrorEvent, so code that only accepts
 * an Action can report errors to whoever subscribes here.
 */
using DalnoDex.Common.Utils;
using Livet;

namespace DalnoDex.Common.ViewModels
{
    public class WebViewModel : ViewModel
    {
        public string Url { get; }
        public MenuHost MenuHost { get; } = new MenuHost();
        public System.Action Error { get; }

        public WebViewModel(string startUrl)
        {
            Url = startUrl;
            // The forwarding lambdas read the outer events only when they are invoked, so handlers
            // attached after construction still receive MenuHost events, and with no handler the
            // call does nothing.
            MenuHost.SelectApplicationEvent += (name, url, engineName) => SelectApplicationEvent?.Invoke(name, url, engineName);
            MenuHost.SelectWebEvent += url => SelectWebEvent?.Invoke(url);
            MenuHost.SelectCommandEvent += (kill, command, args) => SelectCommandEvent?.Invoke(kill, command, args);
            MenuHost.RunAppEvent += (appName, version, args) => RunAppEvent?.Invoke(appName, version, args);
            // ErrorEvent is read when Error is invoked, so handlers attached to ErrorEvent later
            // still receive the call.
            Error = () => ErrorEvent?.Invoke();
        }

        public void Initialize()
        {
        }

        #region デリゲート定義

        public delegate void SelectApplicationMethodDelegate(string name, string baseUrl, string engineName);
        public event SelectApplicationMethodDelegate SelectApplicationEvent;

        public delegate void SelectWebMethodDelegate(string url);
        public event SelectWebMethodDelegate SelectWebEvent;

        public delegate void SelectCommandMethodDelegate(string kill, string command, string args);
        public event SelectCommandMethodDelegate SelectCommandEvent;

        public delegate void RunAppMethodDelegate(string appName, string version, string args);
        public event RunAppMethodDelegate RunAppEvent;

        public delegate void ErrorMethodDelegate();
        public event ErrorMethodDelegate ErrorEvent;

        #endregion
    }
}
