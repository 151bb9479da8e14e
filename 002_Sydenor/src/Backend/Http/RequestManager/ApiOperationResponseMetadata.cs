namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// What a response tells about its content, for caching.
    /// </summary>
    public class ApiOperationResponseMetadata
    {
        public string ETag { get; set; }
        public long? ContentSize { get; set; }
    }
}
