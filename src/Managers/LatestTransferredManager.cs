/*
 * Collects the paths passed to AddPicture into a batch, notifies subscribers after each add, and
 * returns the batch's picture and video entries on request. AddPicture starts a five-minute timer,
 * and when it elapses the batch is marked for reset, so the next add begins a fresh list. The list
 * and the reset flag are only touched under a lock on the instance.
 */
using Branevan.Extensions;
using Branevan.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Branevan.Managers {
    public class LatestTransferredManager {
        private static LatestTransferredManager _instance;
        private OnPictureAdded _onPictureAddedHandlers;

        /// <summary>
        /// The single instance is created on first read by the null-coalescing assignment; the
        /// private setter and constructor keep other code from making more.
        /// </summary>
        public static LatestTransferredManager Instance { get => _instance = _instance ?? new LatestTransferredManager(); private set => _instance = value; }

        private List<FileData> lastTransferred = new List<FileData>();

        /// <summary>
        /// Starts true so the first AddPicture creates the list, and is set true again when the
        /// timer elapses; while true, the next add replaces the list instead of appending.
        /// </summary>
        private bool Reset = true;
        private Timer _timer = new Timer(300000); // five minutes

        /// <summary>
        /// Each accessor builds a new combined or reduced delegate and swaps it in with
        /// CompareExchange, retrying whenever another thread changed the field in between.
        /// </summary>
        public event OnPictureAdded onPictureAdded {
            add {
                OnPictureAdded original;
                OnPictureAdded current = _onPictureAddedHandlers;
                do {
                    original = current;
                    OnPictureAdded combined = (OnPictureAdded)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange<OnPictureAdded>(ref _onPictureAddedHandlers, combined, original);
                } while ((object)current != original);
            }
            remove {
                OnPictureAdded original;
                OnPictureAdded current = _onPictureAddedHandlers;
                do {
                    original = current;
                    OnPictureAdded remaining = (OnPictureAdded)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange<OnPictureAdded>(ref _onPictureAddedHandlers, remaining, original);
                }
                while ((object)current != original);
            }
        }
        public delegate void OnPictureAdded(object sender, PictureAddedEventArgs e);

        private LatestTransferredManager() {
        
            _timer.Elapsed += _timer_Elapsed;
        }

        public void AddPicture(string path) {
            lock (this) {
                if (Reset) {
                    lastTransferred = new List<FileData>();
                    Reset = false;
                }
                lastTransferred.Add(new FileData(path));

                // Count already includes the path just added, so the first add after a reset
                // reports 1; subscribers run while the lock is still held.
                _onPictureAddedHandlers.RaiseEvent(this, new PictureAddedEventArgs { Count = lastTransferred.Count, LastPicture = path });

                _timer.Start();
            }
        }

        /// <summary>
        /// Builds a new list holding only PICTURE and VIDEO entries, copied under the lock so a
        /// concurrent AddPicture cannot change the list mid-loop.
        /// </summary>
        public List<FileData> GetLastTransferred() {
            var ret = new List<FileData> {};
            lock (this) {
                foreach (var item in lastTransferred) {
                    if(item.FileType == FileType.PICTURE) {
                        ret.Add(item);
                    } else if (item.FileType == FileType.VIDEO) {
                        ret.Add(item);
                    }
                }
            }

            return ret;
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e) {
            // The old batch stays until the next AddPicture replaces it, so GetLastTransferred
            // still returns it meanwhile. The lock keeps an AddPicture from starting a batch
            // between the two lines, whose timer Stop would then cancel.
            lock (this) {
                Reset = true;
                _timer.Stop();
            }
        }
    }
}
