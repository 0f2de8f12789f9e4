/*
 * Event-argument classes, each carrying one value for a change notification: a count, a device or
 * client state, a wallpaper path, or progress of data being received.
 */
using System;
using Branevan.Transfer;
using sP2PLib;

namespace Branevan.Models
{
    public class PicturesToTransferChangedArgs : EventArgs
    {
        public int PicturesToTransfer { get; set; }
    }

    public class TransferredImagesChangedArgs : EventArgs
    {
        public int TransferredImages { get; set; }
    }

    public class StateChangedArgs : EventArgs
    {
        public DeviceState DeviceState { get; set; }
    }

    public class WallpaperChangedArgs : EventArgs
    {
        public string WallpaperPath { get; set; }
    }

    public class TransferringStateChangedArgs : EventArgs
    {
        public ClientState ClientState { get; set; }
    }

    public class ReceivingProgressChangedEventArgs : EventArgs
    {
        public ReceivingProgressChangedEventArgs() { }
        /// <summary>
        /// Percentage is computed once here, e.g. 250 of 1000 gives 25.0. Later property sets don't
        /// recompute it, and a total of 0 yields Infinity or NaN from double division.
        /// </summary>
        public ReceivingProgressChangedEventArgs(long received, long total)
        {
            Total = total;
            Received = received;
            Percentage = (double)received / total * 100.0;
        }

        public long Total { get; set; }
        public long Received { get; set; }
        public double Percentage { get; set; }
    }
}
