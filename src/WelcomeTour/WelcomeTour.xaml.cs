/*
 * Steps a window through its child pages one at a time. The constructor shows the first page, and
 * each Next click shows the following page or, on the last page, closes the window. The current
 * index is kept in page, which Next_Click reads to choose between the two.
 */
using Branevan.Dialogs;
using Branevan.Extensions;
using Branevan.Localization;
using Branevan.Managers;
using System;
using System.Reflection;
using System.Windows;
using EventManager = Branevan.Managers.EventManager;

namespace Branevan.WelcomeTour
{
    /// <summary>
    /// The tour of the first start: four pages, each reported with its Tutorial event. However it
    /// ends, it counts as completed, so it shows once.
    /// </summary>
    public partial class WelcomeTour : Window
    {
        private int page;

        public WelcomeTour()
        {
            InitializeComponent();
            MessageDialog.SetOwner(this);
            showPage(0);
        }

        private void showPage(int index)
        {
            page = index;
            for (int i = 0; i < _pages.Children.Count; i++)
                _pages.Children[i].Visibility = i == index ? Visibility.Visible : Visibility.Hidden;

            // The last page's button reads Finish: with four pages, index 3 gets Finish and
            // indexes 0 to 2 get Next.
            _next.Content = this.FindString(index == _pages.Children.Count - 1 ? LocalMessages.Finish : LocalMessages.Next);

            var em = EventManager.Instance;
            // This array has exactly four entries, so an index of 4 or more throws; each added
            // page needs its own entry here.
            new Action[] { em.Tutorial1, em.Tutorial2, em.Tutorial3, em.Tutorial4 }[index]();
        }

        [Obfuscation(Feature = "renaming")]
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (page == _pages.Children.Count - 1)
                Close();
            else
                showPage(page + 1);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            UserSettingsManager.Instance.TutorialCompleted = true;
        }
    }
}
