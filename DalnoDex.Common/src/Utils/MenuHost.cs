using System.Runtime.InteropServices;
using DalnoDex.Common.ViewModels;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// The object a landing web page calls (window.external in the web view) to pick a server,
    /// a web page, a command or a standalone app. Each call is handed on as an event.
    /// </summary>
    [ComVisible(true)]
    public class MenuHost
    {
        public event WebViewModel.SelectApplicationMethodDelegate SelectApplicationEvent;

        public event WebViewModel.SelectWebMethodDelegate SelectWebEvent;

        public event WebViewModel.SelectCommandMethodDelegate SelectCommandEvent;

        public event WebViewModel.RunAppMethodDelegate RunAppEvent;

        public void SelectApplication(string name, string url, string engineName) => SelectApplicationEvent?.Invoke(name, url, engineName);

        public void SelectWeb(string url) => SelectWebEvent?.Invoke(url);

        public void SelectCommand(string kill, string command, string args) => SelectCommandEvent?.Invoke(kill, command, args);

        public void RunApp(string appName, string version, string args) => RunAppEvent?.Invoke(appName, version, args);
    }
}
