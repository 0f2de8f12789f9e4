using System.Windows;
using System.Windows.Threading;
using Branevan.Controls;
using Branevan.Managers;
using Microsoft.Shell;
using EventManager = Branevan.Managers.EventManager;

namespace Branevan
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static App Instance { get; private set; }

        public App()
        {
            // Set before anything else: the sidebar reads its labels through it while the main
            // window is built.
            Instance = this;
        }

        public string FindString(string key)
        {
            return (string)FindResource(key);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (!SingleInstance.Claim("Branevan"))
            {
                Shutdown();
                return;
            }

            EventManager.Instance.Start();
            Global.CurrentPath = UserSettingsManager.Instance.HomeFolder;

            MainWindow window = new MainWindow();
            MainWindow = window;
            Global.TrayContextMenu = new TrayContextMenu();

            // A file path argument opens that picture.
            if (e.Args.Length > 0)
                window.ShowDialog(e.Args[0]);
            else
                window.Show();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            EventManager.Instance.UnhandledException(e.Exception);
        }
    }
}
