namespace Branevan.Dialogs
{
    /// <summary>
    /// The answer of a dialog.
    /// </summary>
    public enum ResultType
    {
        OK,
        CANCEL,
        YES,
        NO,
        HIDE
    }
}
