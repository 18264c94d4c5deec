/*
 * Wraps one listed file path together with the collection that holds it, serving both lists of the
 * main window for display and for duplicate checks. Index, path parts and equality are all worked
 * out on demand from the path and that collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using System.Collections.Generic;

namespace Cryplix
{
    public class FileDescriptor
    {
        private ObservableCollection<FileDescriptor> parent;

        public int Index
        {
            // One-based row number found by IndexOf, which uses Equals, on every read.
            get { return parent.IndexOf(this) + 1; }
        }

        private string file;
        public string File
        {
            get { return file; }
        }
        public string FilePath
        {
            // The path must contain a backslash, or LastIndexOf gives -1 and Remove throws.
            // Example: "C:\docs\a.txt" yields "C:\docs".
            get { return file.Remove(file.LastIndexOf('\\')); }
        }
        public string FileName
        {
            get { return Path.GetFileName(file); }
        }

        public FileDescriptor(ObservableCollection<FileDescriptor> parent, string file)
        {
            this.parent = parent;
            this.file = file;
        }

        public override bool Equals(object obj)
        {
            // Equal only for the same parent collection instance and the identical, case-sensitive
            // path string.
            if (obj is FileDescriptor &&
                (obj as FileDescriptor).parent == parent &&
                (obj as FileDescriptor).file == file)
            {
                return true;
            }
            return false;
        }
        public static bool operator ==(FileDescriptor fileDescriptor1, FileDescriptor fileDescriptor2)
        {
            // Static object.Equals returns true for two nulls and false when only one is null, and
            // otherwise calls the override above.
            return Equals(fileDescriptor1, fileDescriptor2);
        }
        public static bool operator !=(FileDescriptor fileDescriptor1, FileDescriptor fileDescriptor2)
        {
            return !Equals(fileDescriptor1, fileDescriptor2);
        }
    }
}
