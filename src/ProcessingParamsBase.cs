/*
 * Carries the file paths and password of one run to the background worker, and its subclass type
 * selects encryption or decryption.
 */
namespace Cryplix
{
    public class ProcessingParamsBase
    {
        /// <summary>
        /// Файлы.
        /// </summary>
        public string[] Files { get; set; }
        /// <summary>
        /// Пароль.
        /// </summary>
        public string Password { get; set; }

        public ProcessingParamsBase(string[] files, string password)
        {
            this.Files = files;
            this.Password = password;
        }
    }
}
