using System.Drawing;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Asks whether to quit: YES quits, HIDE sends the window to the tray, NO (also when closed)
    /// stays.
    /// </summary>
    public static class YesNoHideDialog
    {
        public static ResultType Show(string title, string message)
        {
            return MessageDialog.Ask(title, message, SystemIcons.Question, ResultType.YES, ResultType.HIDE, ResultType.NO);
        }
    }
}
