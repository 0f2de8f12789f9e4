using System.Drawing;

namespace Branevan.Dialogs
{
    /// <summary>
    /// Asks a question: YES or NO (also when closed).
    /// </summary>
    public static class YesNoDialog
    {
        public static ResultType Show(string title, string message)
        {
            return MessageDialog.Ask(title, message, SystemIcons.Question, ResultType.YES, ResultType.NO);
        }
    }
}
