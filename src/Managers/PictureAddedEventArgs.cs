/*
 * Carries a count and the last picture's string for each picture-added event.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Branevan.Managers
{
    public class PictureAddedEventArgs : EventArgs
    {
        public int Count { get; set; }
        public string LastPicture { get; set; }
    }
}
