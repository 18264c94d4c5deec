/*
 * Runs the main window, where the user builds two file lists, one to encrypt and one to decrypt,
 * through an open dialog or drag and drop, then processes one list with a password on a single
 * BackgroundWorker. A Process button collects the paths, sums their sizes into totalBytes and
 * starts the worker with an EncryptionParams or DecryptionParams. bw_DoWork checks that type and
 * calls EncryptFile or DecryptFile for each file. Each file is written with TripleDES, in
 * 1024-byte chunks, to a sibling ".tmp" file, with progress reported as a share of all bytes, and
 * ProcessTemporaryFile then swaps the result in. The completion handler resets the matching tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Security.Cryptography;
using Cryplix.Properties;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace Cryplix
{
    public partial class EncryplixBase : Window
    {
        /// <summary>
        /// One worker serves both tabs. The IsBusy checks in the Process handlers stop a second run
        /// from starting, and that matters because both modes share totalBytes, processedBytes and
        /// cancelled.
        /// </summary>
        private BackgroundWorker bw;
        /// <summary>
        /// Encryption list, bound to lvEs. Each FileDescriptor in it holds this collection as its
        /// parent, which Index and Equals rely on.
        /// </summary>
        private ObservableCollection<FileDescriptor> files;
        /// <summary>
        /// Decryption list, bound to lvDs. Descriptors here compare unequal to those in the
        /// encryption list, so the same path may appear in both.
        /// </summary>
        private ObservableCollection<FileDescriptor> filesForDecryption;
        /// <summary>
        /// Sum of the sizes of every file in the current run, set by CountTotalBytes before the
        /// worker starts. It is the denominator of the progress percentage.
        /// </summary>
        private long totalBytes;
        /// <summary>
        /// Running byte count across all files of a run. It is not reset per file, so progress
        /// climbs from 0 to 100 once over the whole list.
        /// </summary>
        private long processedBytes;
        /// <summary>
        /// Written on the worker thread at the end of bw_DoWork and read on the UI thread in
        /// bw_RunWorkerCompleted. It decides whether the list is cleared and success is announced.
        /// </summary>
        private bool cancelled;

        #region Constructor
        
        public EncryplixBase()
        {
            // Инициализация главного окна.
            InitializeComponent();
            // Инициализация процессора шифрования/дешифрования.
            bw = new BackgroundWorker();
            // DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted are
            // raised on the UI thread, so only those two handlers touch controls directly.
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // Both flags are needed: without them ReportProgress and CancelAsync throw
            // InvalidOperationException.
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            // Инициализация файлов для шифрования.
            files = new ObservableCollection<FileDescriptor>();
            // Because the source is an ObservableCollection, the list view follows Add, Remove and
            // Clear with no further code.
            lvEs.ItemsSource = files;
            // Инициализация файлов для расшифрования.
            filesForDecryption = new ObservableCollection<FileDescriptor>();
            lvDs.ItemsSource = filesForDecryption;
            this.Focus();
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The window template must contain a Button named CloseButtonPart. A missing part
            // makes GetTemplateChild return null, so the Click hookup throws, and a part of
            // another type fails the cast.
            var closeButton = (Button)this.GetTemplateChild("CloseButtonPart");
            closeButton.Click += new RoutedEventHandler(closeButton_Click);
        }

        void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Private methods

        #region UI Events
        
        /// <summary>
        /// Перемещение окна мышью.
        /// </summary>
        private void wnd_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        #endregion

        #region Processor Events

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The runtime type of the argument selects the operation, and the same password is
            // applied to every file of the run.
            var processingParamsBase = e.Argument as ProcessingParamsBase;
            foreach (var file in processingParamsBase.Files)
            {
                if (processingParamsBase is EncryptionParams)
                {
                    EncryptFile(file, processingParamsBase.Password);
                }
                else if (processingParamsBase is DecryptionParams)
                {
                    DecryptFile(file, processingParamsBase.Password);
                }
                // Checked after each file so that no further file is started once cancel is
                // requested. EncryptFile and DecryptFile also check it between chunks.
                if (bw.CancellationPending)
                {
                    break;
                }
            }
            // Captured here, before completion is raised, so that a cancelled run keeps its list.
            cancelled = bw.CancellationPending;
            // Passing the params object through as the result tells bw_RunWorkerCompleted which
            // tab to reset.
            e.Result = e.Argument;
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The user state is a throwaway EncryptionParams or DecryptionParams built only as a
            // tag. Its type picks which progress bar moves.
            if (e.UserState is EncryptionParams)
            {
                pbEncrypting.Value = e.ProgressPercentage;
            }
            else if (e.UserState is DecryptionParams)
            {
                pbDecrypting.Value = e.ProgressPercentage;
            }
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Both branches restore the Process button, hide Cancel and reset the bar. A file
            // error is shown by the worker and does not count as cancellation, so the list is
            // still cleared afterwards.
            if (e.Result is EncryptionParams)
            {
                bProcessEncryption.Visibility = Visibility.Visible;
                bCancelEncryption.Visibility = Visibility.Hidden;
                pbEncrypting.Value = 0;
                pbEncrypting.Visibility = Visibility.Hidden;
                if (!cancelled)
                {
                    files.Clear();
                    ShowMessage("Шифрование успешно завершено!", MessageBoxType.Message);
                }
            }
            else if (e.Result is DecryptionParams)
            {
                bProcessDecryption.Visibility = Visibility.Visible;
                bCancelDecryption.Visibility = Visibility.Hidden;
                pbDecrypting.Value = 0;
                pbDecrypting.Visibility = Visibility.Hidden;
                if (!cancelled)
                {
                    filesForDecryption.Clear();
                    ShowMessage("Дешифрование успешно завершено!", MessageBoxType.Message);
                }
            }
        }

        #endregion

        #region Bindings events
        
        private void AddFilesToEncryptionListBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog();
            var dlgResult = fileDialog.ShowDialog();
            // True only when the user confirmed the dialog. Cancel or closing the dialog gives
            // false, and nothing is added.
            if (dlgResult.GetValueOrDefault() && dlgResult.HasValue)
            {
                foreach (string file in fileDialog.FileNames)
                {
                    // A fresh descriptor is built only for comparison. Equals matches on the
                    // parent collection and the exact path string, so a path already listed is
                    // skipped.
                    if (!files.Contains(new FileDescriptor(files, file)))
                    {
                        files.Add(new FileDescriptor(files, file));
                    }
                }
            }
        }

        private void AddFilesToEncryptionListBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void RemoveFilesFromEncryptionListBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            files.Remove(lvEs.SelectedItem as FileDescriptor);
        }

        private void RemoveFilesFromEncryptionListBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disables removal when no row is selected, so Remove is never handed null through
            // this command.
            e.CanExecute = lvEs.SelectedItem != null ? true : false;
        }

        private void AddFilesToDecryptionListBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog();
            var dlgResult = fileDialog.ShowDialog();
            if (dlgResult.GetValueOrDefault() && dlgResult.HasValue)
            {
                foreach (string file in fileDialog.FileNames)
                {
                    if (!filesForDecryption.Contains(new FileDescriptor(filesForDecryption, file)))
                    {
                        filesForDecryption.Add(new FileDescriptor(filesForDecryption, file));
                    }
                }
            }
        }

        private void AddFilesToDecryptionListBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void RemoveFilesFromDecryptionListBinding_Executed(object sender, RoutedEventArgs e)
        {
            filesForDecryption.Remove(lvDs.SelectedItem as FileDescriptor);
        }

        private void RemoveFilesFromDecryptionListBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = lvDs.SelectedItem != null ? true : false;
        }

        #endregion

        #region Drag and drop events
        
        private void lvEs_DragEnter(object sender, DragEventArgs e)
        {
            // Only shell file drops are accepted. Any other dragged data shows the no-drop cursor.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.All : DragDropEffects.None;
        }

        private void lvEs_Drop(object sender, DragEventArgs e)
        {
            string[] draggedFiles = (string[])e.Data.GetData(DataFormats.FileDrop, true);
            foreach (string file in draggedFiles)
            {
                // File.Exists is false for directories, so dropped folders are ignored rather than
                // expanded. Duplicates are skipped the same way as in the dialog handler.
                if (File.Exists(file) && !files.Contains(new FileDescriptor(files, file)))
                {
                    files.Add(new FileDescriptor(files, file));
                }
            }
        }

        private void lvDs_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.All : DragDropEffects.None;
        }

        private void lvDs_Drop(object sender, DragEventArgs e)
        {
            string[] draggedFiles = (string[])e.Data.GetData(DataFormats.FileDrop, true);
            foreach (string file in draggedFiles)
            {
                // Same filtering as lvEs_Drop, applied to the decryption list.
                if (File.Exists(file) && !filesForDecryption.Contains(new FileDescriptor(filesForDecryption, file)))
                {
                    filesForDecryption.Add(new FileDescriptor(filesForDecryption, file));
                }
            }
        }

        #endregion

        #region Encryption/decryption

        private void bProcessEncryption_Click(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync throws while the worker is busy, and the running job owns the shared
            // byte counters, so a second start is refused here.
            if (bw.IsBusy)
            {
                ShowMessage("Дождитесь завершения текущего процесса!", MessageBoxType.Message);
                return;
            }
            // Encryption requires the two password boxes to match. Decryption reads a single box.
            if (tbPassword.Password != tbConfirmPassword.Password)
            {
                ShowMessage("Введенные пароли не совпадают!", MessageBoxType.Message);
                return;
            }

            var fileList = new List<string>();
            foreach (var file in files)
            {
                fileList.Add(file.File);
            }
            // Must run before the worker starts, because it sets totalBytes and resets
            // processedBytes to 0. With an empty list the worker ends at once and the success
            // message still appears.
            CountTotalBytes(fileList.ToArray());

            bProcessEncryption.Visibility = Visibility.Hidden;
            bCancelEncryption.Visibility = Visibility.Visible;
            pbEncrypting.Visibility = Visibility.Visible;
            // The password string is taken when the run starts, so editing the box during the run
            // has no effect on it.
            bw.RunWorkerAsync(new EncryptionParams(fileList.ToArray(), tbPassword.Password));
        }

        private void bCancelEncryption_Click(object sender, RoutedEventArgs e)
        {
            // In Question mode ShowMessage returns true only for Yes. CancelAsync only sets
            // CancellationPending, and the worker stops at its next chunk check.
            var dlgResult = ShowMessage("Остановить процесс шифрования?", MessageBoxType.Question);
            if (dlgResult.GetValueOrDefault() && dlgResult.HasValue)
            {
                bw.CancelAsync();
            }
        }

        private void bProcessDecryption_Click(object sender, RoutedEventArgs e)
        {
            if (bw.IsBusy)
            {
                ShowMessage("Дождитесь завершения текущего процесса!", MessageBoxType.Message);
                return;
            }
            var fileList = new List<string>();
            foreach (var file in filesForDecryption)
            {
                fileList.Add(file.File);
            }
            // totalBytes here is the size of the encrypted files, while progress during decryption
            // counts decrypted bytes.
            CountTotalBytes(fileList.ToArray());

            bProcessDecryption.Visibility = Visibility.Hidden;
            bCancelDecryption.Visibility = Visibility.Visible;
            pbDecrypting.Visibility = Visibility.Visible;
            bw.RunWorkerAsync(new DecryptionParams(fileList.ToArray(), tbDecryptionPassword.Password));
        }

        private void bCancelDecryption_Click(object sender, RoutedEventArgs e)
        {
            var dlgResult = ShowMessage("Остановить процесс дешифрования?", MessageBoxType.Question);
            if (dlgResult.GetValueOrDefault() && dlgResult.HasValue)
            {
                bw.CancelAsync();
            }
        }

        #endregion

        #region Contacts

        private void hlEmail_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("mailto:info@vendor.example");
        }

        private void hlWebsite_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/cryplix/");
        }

        #endregion

        #region Global functions
        
        /// <summary>
        /// Высчитывает размер всех обрабатывающих файлов.
        /// </summary>
        /// <param name="files">Список файлов.</param>
        private void CountTotalBytes(string[] files)
        {
            // Both counters restart for every run. Example: files of 3000 and 1000 bytes give a
            // totalBytes of 4000.
            totalBytes = 0;
            processedBytes = 0;
            foreach (string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);
                totalBytes += fileInfo.Length;
            }
        }

        #region Encryption/decryption

        /// <summary>
        /// Шифрует файл.
        /// </summary>
        /// <param name="file">
        /// Полный путь и имя файла.
        /// </param>
        /// <param name="password">
        /// Пароль.
        /// </param>
        private void EncryptFile(string file, string password)
        {
            FileStream originalFileFs = null;
            FileStream encryptedFileFs = null;
            try
            {
                // The original is opened read-only and the output goes to the same path with
                // ".tmp" appended. The original stays untouched until ProcessTemporaryFile swaps
                // the two.
                originalFileFs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                encryptedFileFs = new FileStream(file + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None);

                TripleDESCryptoServiceProvider cryptic = new TripleDESCryptoServiceProvider();
                byte[] tmpSource = Encoding.UTF8.GetBytes(password);
                PasswordDeriveBytes hash = new PasswordDeriveBytes(tmpSource, null);
                // The key is derived from the UTF-8 password bytes with no salt, through
                // CryptDeriveKey with TripleDES, SHA1 and 192 bits, and the IV is then set to
                // eight zero bytes. DecryptFile repeats these exact steps, so any change must be
                // made in both places or the two stop matching.
                cryptic.Key = hash.CryptDeriveKey("TripleDES", "SHA1", 192, cryptic.IV);
                cryptic.IV = new byte[8];
                // Zeroes the password byte copy in place once the key has been derived.
                ClearBytes(tmpSource);
                // In write mode, plaintext chunks written to encStream arrive encrypted in the
                // .tmp stream.
                CryptoStream encStream = new CryptoStream(encryptedFileFs, cryptic.CreateEncryptor(), CryptoStreamMode.Write);

                int readBytes = -1;
                byte[] inputFileBytes = new byte[1024];

                // The first chunk is read before the loop so that the while test sees 0 at end of
                // file. An empty file skips the loop entirely.
                readBytes = originalFileFs.Read(inputFileBytes, 0, 1024);
                processedBytes += readBytes;
                // Percentage over the whole run. Example: with a totalBytes of 4096, a first read
                // of 1024 reports 25.
                bw.ReportProgress((int)(processedBytes * 100d / totalBytes), new EncryptionParams(null, null));

                while (readBytes != 0)
                {
                    // Отслеживаем отмену.
                    if (bw.CancellationPending)
                    {
                        // On cancel the partial .tmp file is deleted and the original is left as
                        // it was. Returning here skips ProcessTemporaryFile.
                        cryptic.Clear();
                        encStream.Close();
                        encryptedFileFs.Close();
                        originalFileFs.Close();
                        File.Delete(file + ".tmp");
                        return;
                    }

                    // Only readBytes bytes are written, since the final chunk is usually shorter
                    // than 1024.
                    encStream.Write(inputFileBytes, 0, readBytes);
                    readBytes = originalFileFs.Read(inputFileBytes, 0, 1024);
                    processedBytes += readBytes;
                    bw.ReportProgress((int)(processedBytes * 100d / totalBytes), new EncryptionParams(null, null));
                }

                cryptic.Clear();
                encStream.Flush();
                // Closing the CryptoStream writes the final padded block and closes the output
                // stream. It has to happen before the file is swapped in.
                encStream.Close();
            }
            catch (Exception ex)
            {
                // This runs on the worker thread. ShowMessage blocks here until the dialog is
                // closed, and the run then moves on to the next file without replacing this one.
                ShowMessage(ex.Message, MessageBoxType.Message);
                return;
            }
            finally
            {
                // Closing a stream that was already closed on the success or cancel path does
                // nothing further.
                if (encryptedFileFs != null) encryptedFileFs.Close();
                if (originalFileFs != null) originalFileFs.Close();
            }
            // Reached only after a full pass with no exception and no cancel.
            ProcessTemporaryFile(file);
        }

        /// <summary>
        /// Расшифровывает файл.
        /// </summary>
        /// <param name="file">
        /// Полный путь и имя файла.
        /// </param>
        /// <param name="password">
        /// Пароль.
        /// </param>
        private void DecryptFile(string file, string password)
        {
            FileStream encryptedFileFs = null;
            FileStream decryptedFileFs = null;
            try
            {
                encryptedFileFs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                decryptedFileFs = new FileStream(file + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None);
                
                TripleDESCryptoServiceProvider cryptic = new TripleDESCryptoServiceProvider();
                byte[] tmpSource = Encoding.UTF8.GetBytes(password);
                PasswordDeriveBytes hash = new PasswordDeriveBytes(tmpSource, null);
                cryptic.Key = hash.CryptDeriveKey("TripleDES", "SHA1", 192, cryptic.IV);
                cryptic.IV = new byte[8];
                ClearBytes(tmpSource);

                // In read mode, reading decStream pulls ciphertext from the file and returns
                // plaintext, so the output file stream is written directly. A wrong password
                // usually fails on the final block and lands in the catch below.
                CryptoStream decStream = new CryptoStream(encryptedFileFs, cryptic.CreateDecryptor(), CryptoStreamMode.Read);

                int readBytes = -1;
                byte[] readBytesBuffer = new byte[1024];

                readBytes = decStream.Read(readBytesBuffer, 0, 1024);
                // Counts decrypted bytes, with the same percentage formula as in encryption.
                processedBytes += readBytes;
                bw.ReportProgress((int)(processedBytes * 100d / totalBytes), new DecryptionParams(null, null));

                while (readBytes != 0)
                {
                    // Отслеживаем отмену.
                    if (bw.CancellationPending)
                    {
                        cryptic.Clear();
                        decStream.Close();
                        decryptedFileFs.Close();
                        encryptedFileFs.Close();
                        File.Delete(file + ".tmp");
                        return;
                    }

                    // Here the CryptoStream wraps the input rather than the output, so plaintext
                    // goes straight to the file.
                    decryptedFileFs.Write(readBytesBuffer, 0, readBytes);
                    readBytes = decStream.Read(readBytesBuffer, 0, 1024);
                    processedBytes += readBytes;
                    bw.ReportProgress((int)(processedBytes * 100d / totalBytes), new DecryptionParams(null, null));
                }

                cryptic.Clear();
                decryptedFileFs.Flush();
                // Closing decStream also closes the encrypted input stream beneath it.
                decStream.Close();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxType.Message);
                return;
            }
            finally
            {
                if (decryptedFileFs != null)
                {
                    decryptedFileFs.Close();
                }
                if (encryptedFileFs != null) encryptedFileFs.Close();
            }
            ProcessTemporaryFile(file);
        }

        /// <summary>
        /// Обработывает зашифрованный/расшифрованный временный файл.
        /// </summary>
        /// <param name="file">
        /// Полный путь и имя файла.
        /// </param>
        private void ProcessTemporaryFile(string file)
        {
            try
            {
                // The original is deleted first because File.Move does not overwrite an existing
                // target. If Move then fails, the data survives only in the ".tmp" file, and the
                // error is shown.
                File.Delete(file);
                File.Move(file + ".tmp", file);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxType.Message);
            }
        }

        /// <summary>
        /// Очистка буффера.
        /// </summary>
        /// <param name="buffer">Буффер.</param>
        private void ClearBytes(byte[] buffer)
        {
            // Check arguments.
            if (buffer == null)
            {
                // Null is rejected. Any other array has every element set to 0 in place, so the
                // caller's own buffer is cleared.
                throw new ArgumentException("'buffer' is null");
            }
            for (int i = 0; i != buffer.Length; i++)
            {
                buffer[i] = 0;
            }
        }

        #endregion

        private bool? ShowMessage(string message, MessageBoxType type)
        {
            // Calls from the worker thread are re-run on the UI thread through Invoke, which
            // blocks the caller until the dialog returns.
            if (!Dispatcher.CheckAccess())
            {
                return (bool?)Dispatcher.Invoke(DispatcherPriority.Normal, new Func<bool?>(() => ShowMessage(message, type)));
            }
            var messageBox = new Message();
            messageBox.MessageBoxType = type;
            messageBox.MessageText = message;
            // Owner keeps the dialog above the main window.
            messageBox.Owner = this;
            // Returns true from Close or Yes and false from No, as set by the Message button
            // handlers.
            return messageBox.ShowDialog();
        }

        #endregion

        #endregion
    }
}
