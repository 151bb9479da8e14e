/*
 * Adds a typed, read-only Data value to ApiBaseFormatter, set once in the constructor.
 */
namespace Sydenor.UI.Common.Formatting
{
    public abstract class ApiDataFormatter<T> : ApiBaseFormatter
    {
        protected ApiDataFormatter(T data, string localazyKey, string iconUrl = null) : base(localazyKey, iconUrl)
        {
            Data = data;
        }

        protected T Data { get; }
    }
}
