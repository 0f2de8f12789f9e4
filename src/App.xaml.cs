using System;
using System.Windows;
using System.Windows.Threading;
using Branevan.Controls;
using Branevan.Managers;
using Branevan.Models;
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
                SingleInstance.Send("Branevan", e.Args);
                Shutdown();
                return;
            }

            EventManager.Instance.Start();
            Global.CurrentPath = UserSettingsManager.Instance.HomeFolder;

            MainWindow window = new MainWindow();
            MainWindow = window;
            Global.TrayContextMenu = new TrayContextMenu();
            SingleInstance.Listen("Branevan", args => Dispatcher.BeginInvoke(new Action(() => showFromAnotherStart(window, args))));

            // The thumbnail rows are sized from the screen's work area.
            window.WindowState = WindowState.Maximized;

            // A file path argument opens that picture.
            if (e.Args.Length > 0)
                window.ShowDialog(e.Args[0]);
            else
                window.Show();
        }

        /// <summary>
        /// A later start shows the window as the tray's Show item does, and opens its path.
        /// </summary>
        private static void showFromAnotherStart(MainWindow window, string[] args)
        {
            EventManager.Instance.Show();
            window.WindowState = WindowState.Maximized;
            window.Show();
            window.Activate();
            if (args.Length > 0)
                window.ShowPicture(new FileData(args[0]));
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            EventManager.Instance.UnhandledException(e.Exception);
        }
    }
}
