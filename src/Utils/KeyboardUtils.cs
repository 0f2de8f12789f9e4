/*
 * Reports whether either Ctrl key or either Shift key is held, reading WPF's live keyboard state
 * at the moment of the call.
 */
using System.Windows.Input;

namespace Branevan.Utils
{
    public static class KeyboardUtils
    {
        public static bool IsCtrlDown()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        public static bool IsShiftDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }
    }
}
