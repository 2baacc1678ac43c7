/*
 * Allows one running instance via a named mutex, then exposes the shared BackendService in
 * Properties and loads its site list.
 */
using System.Windows;
using brabevel.utils;

namespace brabevel
{
    public static class globals
    {
        public static BackendService bks = new BackendService();
    }
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static System.Threading.Mutex _mutex = null;

        public App()
        {
            bool result;
            // result is false when another process already holds this name, so this instance shuts
            // down and returns without using the service.
            _mutex = new System.Threading.Mutex(
              true, "brabevel", out result);
            if (!result)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }
            Properties["bks"] = globals.bks;
            globals.bks.getAllSites();
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
