namespace Sydenor.Backend.ContentProvider.Model
{
    /// <summary>
    /// Anything a content container shows: tiles, headers, buttons, tables.
    /// </summary>
    public interface IContentData
    {
    }
}
