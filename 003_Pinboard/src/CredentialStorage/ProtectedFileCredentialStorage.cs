/*
 * Keeps one password per document address as a file, encrypted with Windows DPAPI in the current
 * user's scope and with a fixed entropy value. GetPath maps an address to a file name through its
 * SHA-1 hash, so load, store and delete for the same address all reach the same file. Each public
 * method runs its file and crypto work on the thread pool through Task.Run. Load reports failure
 * by throwing CredentialsStorageException; store and delete return false and write a trace warning
 * instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CredentialStorage
{
    /// <summary>
    /// Keeps each document password in its own file under &lt;ApplicationData&gt;/galrotix/Credentials,
    /// encrypted for the current user (DPAPI); the file is named by the SHA-1 of the document address.
    /// </summary>
    internal class ProtectedFileCredentialStorage : IUserCredentialStorage
    {
        /// <summary>
        /// The folder is created only when a password is stored; a load before any store fails
        /// reading the file and ends in CredentialsStorageException.
        /// </summary>
        private static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "galrotix", "Credentials");

        /// <summary>
        /// Protect and Unprotect must get the same entropy; with a different value Unprotect throws
        /// CryptographicException for every stored file.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("galrotix.pinboard.documentpassword");

        public Task<string> LoadDocumentPasswordAsync(string documentUrl)
        {
            return Task.Run(() =>
            {
                // GetPath runs outside the try, so a null address faults the task with the hashing
                // call's exception, not CredentialsStorageException.
                string path = GetPath(documentUrl);
                try
                {
                    byte[] secret = ProtectedData.Unprotect(File.ReadAllBytes(path), Entropy, DataProtectionScope.CurrentUser);
                    return Encoding.UTF8.GetString(secret);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is CryptographicException)
                {
                    throw new CredentialsStorageException("No readable password is stored for " + documentUrl, e);
                }
            });
        }

        public Task<bool> TryStoreDocumentPasswordAsync(string documentUrl, string password)
        {
            return Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(Folder);
                    // A null password is stored as an empty string, so it loads back as "".
                    byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(password ?? ""), Entropy, DataProtectionScope.CurrentUser);
                    // Overwrites any password stored earlier for the same address.
                    File.WriteAllBytes(GetPath(documentUrl), secret);
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is CryptographicException)
                {
                    System.Diagnostics.Trace.TraceWarning("CredentialStorage: could not store the password: " + e.Message);
                    return false;
                }
            });
        }

        public Task<bool> TryDeleteDocumentPasswordAsync(string documentUrl)
        {
            return Task.Run(() =>
            {
                string path = GetPath(documentUrl);
                try
                {
                    // A missing file means nothing was stored, so the result is false.
                    if (!File.Exists(path))
                    {
                        return false;
                    }

                    File.Delete(path);
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    System.Diagnostics.Trace.TraceWarning("CredentialStorage: could not delete the password: " + e.Message);
                    return false;
                }
            });
        }

        private static string GetPath(string documentUrl)
        {
            using (var sha1 = SHA1.Create())
            {
                // SHA-1 gives 20 bytes, written as 40 lowercase hex digits, so each name has 40
                // characters plus ".bin". Addresses that differ only in letter case get different
                // files.
                string name = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(documentUrl)).Select(b => b.ToString("x2")));
                return Path.Combine(Folder, name + ".bin");
            }
        }
    }
}
