/*
 * Defines four routed UI commands, for adding files to and removing files from the encryption and
 * decryption lists. Each is created once in the static constructor and exposed through a read-only
 * static property.
 */
using System.Windows.Input;

namespace Cryplix
{
    /// <summary>
    /// Команды безопасности.
    /// </summary>
    public class SecurityCommands
    {
        private static RoutedUICommand addFilesToEncryptionList;
        private static RoutedUICommand removeFilesFromEncryptionList;
        private static RoutedUICommand addFilesToDecryptionList;
        private static RoutedUICommand removeFilesFromDecryptionList;

        static SecurityCommands()
        {
            // Each command gets display text, a name and SecurityCommands as owner type. A bound
            // MenuItem can show the text as its header.
            addFilesToEncryptionList = new RoutedUICommand("Добавить файлы в список для шифрования…", "AddFilesToEncryptionList",    typeof(SecurityCommands) );
            removeFilesFromEncryptionList = new RoutedUICommand("Убрать файлы из списка для шифрования", "RemoveFilesFromEncryptionList", typeof(SecurityCommands));
            addFilesToDecryptionList = new RoutedUICommand("Добавить файлы в список для дешифрования…", "AddFilesToDecryptionList", typeof(SecurityCommands));
            removeFilesFromDecryptionList = new RoutedUICommand("Убрать файлы из списка для дешифрования", "RemoveFilesFromDecryptionList", typeof(SecurityCommands));
        }

        /// <summary>
        /// Each property returns the same instance every time, which routed command bindings rely
        /// on to match a command with its handlers.
        /// </summary>
        public static RoutedUICommand AddFilesToEncryptionList
        {
            get { return SecurityCommands.addFilesToEncryptionList; }
        }

        public static RoutedUICommand RemoveFilesFromEncryptionList
        {
            get { return SecurityCommands.removeFilesFromEncryptionList; }
        }

        public static RoutedUICommand AddFilesToDecryptionList
        {
            get { return SecurityCommands.addFilesToDecryptionList; }
        }

        public static RoutedUICommand RemoveFilesFromDecryptionList
        {
            get { return SecurityCommands.removeFilesFromDecryptionList; }
        }
    }
}
