using System;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Stored data of one user; a DAO checks FirebaseUid against the user it loads for.
    /// </summary>
    [Serializable]
    public class BaseData
    {
        public string FirebaseUid { get; set; }
    }
}
