namespace CredentialStorage
{
    /// <summary>
    /// Makes the password store of the signed-in user.
    /// </summary>
    public class CredentialStorageFactory
    {
        public IUserCredentialStorage CreateCredentialStorage()
        {
            return new ProtectedFileCredentialStorage();
        }
    }
}
