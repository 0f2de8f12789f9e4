/*
 * Puts file paths on the Windows clipboard as a file drop list marked for copy or move, and reads
 * that marking back into a FileOperation for a later paste. The four writers differ only in the
 * byte pattern they store under "Preferred DropEffect" and in which EventManager counter they
 * call, with the number of paths, before the clipboard is replaced. GetFileOperation is the
 * reader: it checks the first byte of that same stream, so the values written here and the values
 * tested there must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using Branevan.Models;

namespace Branevan.Managers
{
    public class ClipboardManager
    {
        //SINGLETON IMPLEMENTATION
        private static ClipboardManager instance;
        public static ClipboardManager Instance
        {
            get { if (instance == null) { instance = new ClipboardManager(); } return instance; }
            private set { instance = value; }
        }
        private ClipboardManager() { }
        public static ClipboardManager GetClipboardManager() { return Instance; }

        /// <summary>
        /// Written whole as the Preferred DropEffect stream; GetFileOperation looks only at the
        /// first byte, which is 5 here and 2 for MOVE_EFFECT.
        /// </summary>
        private static byte[] COPY_EFFECT = {0x05, 0x00, 0x00, 0x00};
        private static byte[] MOVE_EFFECT = {0x02, 0x00, 0x00, 0x00};

        public void CopyIn(IEnumerable<ISelectable> elements)
        {
            // Count() and the later Select each walk elements, so a lazy sequence is enumerated
            // twice.
            EventManager.Instance.Copy(elements.Count());
            System.Collections.Specialized.StringCollection clipboardData =
                new System.Collections.Specialized.StringCollection();
            clipboardData.AddRange(elements.Select(r => r.Path).ToArray());

            MemoryStream m_stream = new MemoryStream();
            m_stream.Write(COPY_EFFECT, 0, COPY_EFFECT.Length);

            System.Windows.DataObject m_data = new DataObject();
            m_data.SetFileDropList(clipboardData);
            // The Windows shell reads this format when pasting to choose between copy and move,
            // and GetFileOperation reads it back the same way.
            m_data.SetData("Preferred DropEffect", m_stream);
            System.Windows.Clipboard.Clear();
            // Clearing first drops any older formats, and passing true keeps the data on the
            // clipboard after the application exits.
            Clipboard.SetDataObject(m_data, true);
        }

        public void CopyIn(FileData CurrentPicture)
        {
            EventManager.Instance.Copy(1);
            System.Collections.Specialized.StringCollection clipboardData =
                new System.Collections.Specialized.StringCollection();
            clipboardData.Add(CurrentPicture.Path);

            MemoryStream m_stream = new MemoryStream();
            m_stream.Write(COPY_EFFECT, 0, COPY_EFFECT.Length);

            System.Windows.DataObject m_data = new DataObject();
            m_data.SetFileDropList(clipboardData);
            m_data.SetData("Preferred DropEffect", m_stream);
            System.Windows.Clipboard.Clear();
            Clipboard.SetDataObject(m_data, true);
        }
        public void CutIn(IEnumerable<ISelectable> elements)
        {
            EventManager.Instance.Cut(elements.Count());
            System.Collections.Specialized.StringCollection clipboardData =
                new System.Collections.Specialized.StringCollection();
            clipboardData.AddRange(elements.Select(r => r.Path).ToArray());

            MemoryStream m_stream = new MemoryStream();
            m_stream.Write(MOVE_EFFECT, 0, MOVE_EFFECT.Length);

            System.Windows.DataObject m_data = new DataObject();
            m_data.SetFileDropList(clipboardData);
            m_data.SetData("Preferred DropEffect", m_stream);
            Clipboard.Clear();
            Clipboard.SetDataObject(m_data, true);
        }
        /// <summary>
        /// Same as CutIn for a selection, but for one FileData path, so the event count is fixed at
        /// 1.
        /// </summary>
        public void CutIn(FileData CurrentPicture)
        {
            EventManager.Instance.Cut(1);
            System.Collections.Specialized.StringCollection clipboardData =
                new System.Collections.Specialized.StringCollection();
            clipboardData.Add(CurrentPicture.Path);

            MemoryStream m_stream = new MemoryStream();
            m_stream.Write(MOVE_EFFECT, 0, MOVE_EFFECT.Length);

            System.Windows.DataObject m_data = new DataObject();
            m_data.SetFileDropList(clipboardData);
            m_data.SetData("Preferred DropEffect", m_stream);
            System.Windows.Clipboard.Clear();
            Clipboard.SetDataObject(m_data, true);
        }

        public FileOperation GetFileOperation()
        {
            FileOperation m_op = new FileOperation();

            // A missing drop list, FileDrop format or effect stream, or an unknown effect byte,
            // returns m_op as freshly constructed, with neither Mode nor Paths set here.
            if (Clipboard.ContainsFileDropList())
            {
                IDataObject m_data = Clipboard.GetDataObject();

                if (!m_data.GetDataPresent(DataFormats.FileDrop)){ return m_op; }
                string[] m_fileList = (string[])m_data.GetData(DataFormats.FileDrop);

                MemoryStream m_stream = (System.IO.MemoryStream)m_data.GetData("Preferred DropEffect", true);
                if (m_stream == null) { return m_op; }
                // ReadByte returns -1 on an empty stream, which falls to the else branch; for
                // example, a stream written by CopyIn starts with 05, so i is 5 and Mode becomes
                // COPY.
                int i = m_stream.ReadByte();
                if (i == 2)
                {
                    m_op.Mode = FileOperationMode.MOVE;
                }
                else if (i == 5)
                {
                    m_op.Mode = FileOperationMode.COPY;
                }
                else
                {
                    return m_op;
                }
                // Paths is set only after a recognised Mode, so a returned file list always comes
                // with a copy or move mode.
                m_op.Paths = m_fileList;
            }
            return m_op;
        }
    }
}
