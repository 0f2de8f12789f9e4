/*
 * Keeps one shared set of selected items, plus running counts of selected files, pictures, videos,
 * media, folders and password-protected files, so the Has and Only queries never walk the set.
 * Add, Remove and Clear keep each item's Selected flag and the counters in step with the set.
 * Batch operations call the private overloads with raiseEvent false and then raise onChanged once.
 * HandleMouseLeftClick turns plain, Ctrl and Shift clicks into these operations. Shift ranges
 * start from LastSelected, the anchor left by the latest Add, and every notification carries a
 * snapshot of all counters.
 */
using System;
using System.Collections.Generic;
using Branevan.Extensions;
using System.Linq;
using Branevan.Models;
using Branevan.Utils;
using Branevan.Transfer;
using System.Windows.Input;
using System.Windows.Controls;

namespace Branevan.Managers
{
    public class SelectionManager
    {
        /// <summary>
        /// Anchor for Shift-click ranges: each Add overwrites it, AddRange puts it back to the
        /// range start, Remove moves it and Clear sets it to null.
        /// </summary>
        private ISelectable _lastSelected;
        public ISelectable LastSelected
        {
            get { return _lastSelected; }
            private set { _lastSelected = value; }
        }

        /// <summary>
        /// A password-protected file counts in branevanPrivateCount instead of picturesCount or
        /// videosCount, but still counts in mediaCount. For example, one protected picture gives
        /// files 1, private 1, pictures 0, media 1.
        /// </summary>
        private int picturesCount = 0;
        private int videosCount = 0;
        private int mediaCount = 0;
        private int filesCount = 0;
        private int folderCount = 0;

        private int branevanPrivateCount = 0;

        public bool HasSelections { get { return Count() > 0; } }

        public delegate void SelectionChanged(object sender, SelectionManagerChangedArgs e);
        public event SelectionChanged onChanged;

        /// <summary>
        /// Duplicates and order follow the ISelectable comparison, while Remove and Exists match
        /// items by Path.
        /// </summary>
        private SortedSet<ISelectable> _selection = new SortedSet<ISelectable>();

        private static SelectionManager _instance;
        /// <summary>
        /// Created on first access; with the constructor private, this is how callers obtain a
        /// manager.
        /// </summary>
        public static SelectionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SelectionManager();
                }

                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        private SelectionManager()
        {
            
        }
        
        public static SelectionManager GetSelectionManager()
        {
            return SelectionManager.Instance;
        }

        public void Add(ISelectable element)
        {
            Add(element, true);
        }

        /// <summary>
        /// LastSelected and Selected are set even when the item is already in the set, so re-adding
        /// an item still moves the anchor. raiseEvent false lets batch callers add many items and
        /// raise onChanged once at the end.
        /// </summary>
        private void Add(ISelectable element, bool raiseEvent)
        {
            LastSelected = element;

            element.Selected = true;
            // An item already in the set is not counted again.
            bool added = _selection.Add(element);

            // Only a ThumbControl counts as a file and only a Folder as a folder; other
            // ISelectable kinds join the set but change no counter.
            if (added && element is ThumbControl)
            {
                ThumbControl thumb = element as ThumbControl;
                FileData element_data = thumb.MediaData;

                filesCount++;

                if (thumb.IsPasswordProtected)
                {
                    branevanPrivateCount++;
                }
                else if (element_data.FileType == FileType.PICTURE)
                {
                    picturesCount++;
                }
                else if (element_data.FileType == FileType.VIDEO)
                {
                    videosCount++;
                }

                if (element_data.FileType == FileType.VIDEO || element_data.FileType == FileType.PICTURE)
                {
                    mediaCount++;
                }
            }
            else if (added && element is Folder)
            {
                folderCount++;
            }

            if(raiseEvent)
                fireEvent();
        }

        /// <summary>
        /// Per-item events are suppressed and a single onChanged follows the loop, even for an
        /// empty sequence.
        /// </summary>
        public void Add(IEnumerable<ISelectable> elements)
        {
            foreach (ISelectable element in elements)
            {
                Add(element, false);
            }

            fireEvent();
        }

        /// <summary>
        /// Children that are not ISelectable are skipped.
        /// </summary>
        internal void AddAll(UIElementCollection elements)
        {
            foreach (object o in elements)
            {
                if (o is ISelectable)
                    Add(o as ISelectable, false);
            }

            fireEvent();
        }

        /// <summary>
        /// Ranges from the current anchor; with no anchor it just adds to.
        /// </summary>
        public void AddRange(ISelectable to, UIElementCollection controls)
        {
            this.AddRange(_lastSelected, to, controls);
        }

        /// <summary>
        /// Walks controls in display order and selects everything between the first endpoint met
        /// and the other one, inclusive, so from and to may come in either order. Example: with
        /// controls A, B, C, D, E, from D and to B, A is skipped, B opens the range, C is added,
        /// and D is added, matches from and ends the loop, leaving B, C and D selected.
        /// </summary>
        public void AddRange(ISelectable from, ISelectable to, UIElementCollection controls)
        {
            if (from == null)
            {
                Add(to);
                return;
            }

            // Without Ctrl the range replaces the selection; the silent clear avoids an extra
            // event before the final one.
            if (!KeyboardUtils.IsCtrlDown())
                Clear(false);

            bool inRange = false;
            ISelectable element = null;

            foreach (object item in controls)
            {
                if (!(item is ISelectable))
                    continue;

                element = (ISelectable)item;

                if (inRange)
                {
                    Add(element, false);

                    if (element.Path == from.Path)
                        break;
                    else if (element.Path == to.Path)
                        break;
                    else
                        continue;
                }

                if (element.Path == from.Path || element.Path == to.Path)
                {
                    inRange = true;

                    Add(element, false);

                    // When both endpoints are the same item, only that item is added.
                    if (from.Path == to.Path)
                        break;
                }
            }

            // The Adds in the loop moved the anchor to the last item added; restoring from lets
            // later Shift-clicks extend from the same start.
            this.LastSelected = from;
            fireEvent();
        }

        public void Remove(ISelectable element)
        {
            // When the anchor is removed, it moves to the last other item in sort order, or to
            // null if no other item is left.
            if (this.LastSelected != null && element.Path == this.LastSelected.Path)
            {
                this.LastSelected = _selection.LastOrDefault(p => p.Path != element.Path);
            }

            // The decrements use the same branches as Add, so an item that Add counted returns
            // each counter to its earlier value.
            if (element is ThumbControl)
            {
                ThumbControl thumb = element as ThumbControl;
                FileData element_data = thumb.MediaData;
                filesCount--;

                if (thumb.IsPasswordProtected)
                {
                    branevanPrivateCount--;
                }
                else if (element_data.FileType == FileType.PICTURE)
                {
                    picturesCount--;
                }
                else if (element_data.FileType == FileType.VIDEO)
                {
                    videosCount--;
                }

                if (element_data.FileType == FileType.VIDEO || element_data.FileType == FileType.PICTURE)
                {
                    mediaCount--;
                }
            }
            else if (element is Folder)
            {
                folderCount--;
            }

            element.Selected = false;

            // Matching by Path also removes a different object that has the same path.
            _selection.RemoveWhere(p => p.Path == element.Path);

            fireEvent();
        }

        public Boolean Exists(ISelectable element)
        {
            return _selection.Where(p => p.Path == element.Path).Count() > 0;

        }

        public int Count()
        {
            return _selection.Count;
        }

        /// <summary>
        /// ElementAt walks the sorted set from the start, so the index follows sort order and costs
        /// linear time; an index out of range throws.
        /// </summary>
        public ISelectable Get(int index)
        {
            return _selection.ElementAt(index);
        }

        public IEnumerable<ISelectable> GetAll()
        {
            return _selection.AsEnumerable<ISelectable>();
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// Exceptions from resetting an item's Selected flag are swallowed, so the other items are
        /// still reset and the set and counters are still emptied.
        /// </summary>
        private void Clear(bool raiseEvent)
        {
            foreach (ISelectable element in _selection)
            {
                try {
                    element.Selected = false;
                }catch{}
            }

            _selection.Clear();
            this.LastSelected = null;

            this.filesCount = 0;
            this.folderCount = 0;
            this.picturesCount = 0;
            this.videosCount = 0;
            this.mediaCount = 0;
            this.branevanPrivateCount = 0;

            if(raiseEvent)
                fireEvent();
        }

        /// <summary>
        /// Chooses by the item's own Selected flag, not by membership in the set.
        /// </summary>
        public void Toggle(ISelectable element)
        {
            if (!element.Selected)
                Add(element);
            else
                Remove(element);
        }

        /// <summary>
        /// Each Only query needs at least one item of its kind, every selected file to be of that
        /// kind, and no folder. Example: two plain pictures and one protected picture give files 3,
        /// pictures 2 and media 3, so OnlyPicturesSelected is false and OnlyMediaSelected is true.
        /// </summary>
        public bool OnlyProtectedSelected()
        {
            return branevanPrivateCount > 0 && branevanPrivateCount == filesCount && folderCount == 0;
        }

        public bool OnlyVideosSelected()
        {
            return videosCount > 0 && videosCount == filesCount && folderCount == 0;
        }

        public bool OnlyPicturesSelected()
        {
            return folderCount == 0 && picturesCount > 0 && picturesCount == filesCount;
        }

        public bool OnlyMediaSelected()
        {
            return folderCount == 0 && mediaCount > 0 && mediaCount == filesCount;
        }

        /// <summary>
        /// Also true for files of mixed types, as long as no folder is selected.
        /// </summary>
        public bool OnlyFilesSelected()
        {
            return filesCount > 0 && folderCount == 0;
        }

        public bool OnlyFoldersSelected()
        {
            return filesCount == 0 && folderCount > 0;
        }

        public bool HasProtectedSelected()
        {
            return branevanPrivateCount > 0;
        }

        public bool HasPictureSelected()
        {
            return picturesCount > 0;
        }

        public bool HasMediaSelected()
        {
            return mediaCount > 0;
        }

        public bool HasVideoSelected()
        {
            return videosCount > 0;
        }

        public bool HasFileSelected()
        {
            return filesCount > 0;
        }

        public bool HasFolderSelected()
        {
            return folderCount > 0;
        }

        internal void HandleMouseLeftClick(ISelectable selectable, MouseButtonEventArgs e, UIElementCollection controls)
        {
            // A null target clears the whole selection and raises the event.
            if (selectable == null)
            {
                this.Clear();
                return;
            }

            if (KeyboardUtils.IsShiftDown())
            {
                this.AddRange(selectable, controls);
            }
            else if (KeyboardUtils.IsCtrlDown())
            {
                this.Toggle(selectable);
            }
            else
            {
                // Plain click on an already selected item. With two or more selected, the
                // selection shrinks to just this item and the Add raises the one event. If it was
                // the only item, Clear raises the event and the item ends up deselected.
                if (selectable.Selected)
                {
                    int count = this.Count();
                    this.Clear(count < 2);

                    if (count > 1)
                        this.Add(selectable);
                }
                else
                {
                    // After the silent clear, Toggle sees Selected false and calls the public Add,
                    // which raises the single event.
                    this.Clear(false);
                    this.Toggle(selectable);
                }
            }
        }

        /// <summary>
        /// The sender is always the singleton, and the counters are copied into the args so
        /// handlers see the state as of this call.
        /// </summary>
        private void fireEvent()
        {
            SelectionManagerChangedArgs e = new SelectionManagerChangedArgs();
            e.Count = this.Count();
            e.FilesSelected = this.filesCount;
            e.PicturesSelected = this.picturesCount;
            e.VideosSelected = this.videosCount;
            e.MediaSelected = this.mediaCount;
            e.FoldersSelected = this.folderCount;
            e.BranevanPrivatesSelected = this.branevanPrivateCount;

            this.onChanged.RaiseEvent(SelectionManager.Instance, e);
        }

    }
}
