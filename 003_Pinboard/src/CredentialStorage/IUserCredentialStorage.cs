using System.Threading.Tasks;

namespace CredentialStorage
{
    /// <summary>
    /// The user's stored passwords of online documents, by document address.
    /// </summary>
    public interface IUserCredentialStorage
    {
        /// <summary>
        /// The stored password of the document; CredentialsStorageException when none is stored or it
        /// cannot be read.
        /// </summary>
        Task<string> LoadDocumentPasswordAsync(string documentUrl);

        /// <summary>
        /// Stores the password of the document; false when it could not be stored.
        /// </summary>
        Task<bool> TryStoreDocumentPasswordAsync(string documentUrl, string password);

        /// <summary>
        /// Forgets the password of the document; false when none was stored or it could not be deleted.
        /// </summary>
        Task<bool> TryDeleteDocumentPasswordAsync(string documentUrl);
    }
}
