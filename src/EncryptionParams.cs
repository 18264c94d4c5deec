/*
 * Marks a run's file list and password as an encryption job, for both the worker and the progress
 * handlers.
 */
namespace Cryplix
{
    public class EncryptionParams : ProcessingParamsBase
    {
        public EncryptionParams(string[] files, string password)
            : base(files, password) { }
    }
}
