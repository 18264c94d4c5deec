/*
 * Marks a run's file list and password as a decryption job, so the worker and its event handlers
 * pick the decryption path.
 */
namespace Cryplix
{
    public class DecryptionParams : ProcessingParamsBase
    {
        public DecryptionParams(string[] files, string password)
            : base(files, password) { }
    }
}
