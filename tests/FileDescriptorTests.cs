/*
 * Tests how a FileDescriptor behaves inside the ObservableCollection it is built with. Its Index
 * is its position counted from one, and it changes when an earlier item is removed. FilePath is
 * the folder part of a Windows path. Two descriptors match only when both the file and the list
 * are the same, so Contains and Remove find a file only in its own list.
 */
using System.Collections.ObjectModel;
using Cryplix;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Правила описателя файла, как их применяют списки для шифрования и дешифрования.
    /// </summary>
    public class FileDescriptorTests
    {
        /// <summary>
        /// Builds the descriptor for the list first and then adds it, so Index can be read right
        /// after the call.
        /// </summary>
        private static FileDescriptor Add(ObservableCollection<FileDescriptor> files, string file)
        {
            var fileDescriptor = new FileDescriptor(files, file);
            files.Add(fileDescriptor);
            return fileDescriptor;
        }

        [Fact]
        public void IndexIsPositionFromOneAndFollowsRemoval()
        {
            var files = new ObservableCollection<FileDescriptor>();
            var first = Add(files, @"C:\Docs\a.txt");
            var second = Add(files, @"C:\Docs\b.txt");
            Assert.Equal(1, first.Index);
            Assert.Equal(2, second.Index);

            // Removing the first item moves second from position 2 to 1, and its Index becomes 1.
            files.Remove(first);

            Assert.Equal(1, second.Index);
        }

        [Fact]
        public void FilePathIsFolderOfWindowsPath()
        {
            var files = new ObservableCollection<FileDescriptor>();
            Assert.Equal(@"C:\Docs\Work", Add(files, @"C:\Docs\Work\report.doc").FilePath);
        }

        [Fact]
        public void SameFileIsFoundAndRemovedOnlyInItsOwnList()
        {
            var files = new ObservableCollection<FileDescriptor>();
            var filesForDecryption = new ObservableCollection<FileDescriptor>();
            Add(files, @"C:\Docs\a.txt");
            Add(files, @"C:\Docs\b.txt");

            Assert.True(files.Contains(new FileDescriptor(files, @"C:\Docs\a.txt")));
            Assert.False(files.Contains(new FileDescriptor(files, @"C:\Docs\c.txt")));
            Assert.False(files.Contains(new FileDescriptor(filesForDecryption, @"C:\Docs\a.txt")));

            // Comparing null with == or != must give a plain result and not fail.
            FileDescriptor none = null;
            Assert.True(none == null);
            Assert.True(none != files[0]);

            // A new descriptor for the same file in the same list removes the stored one, which
            // leaves only b.txt.
            Assert.True(files.Remove(new FileDescriptor(files, @"C:\Docs\a.txt")));
            Assert.Single(files);
            Assert.Equal(@"C:\Docs\b.txt", files[0].File);
        }
    }
}
