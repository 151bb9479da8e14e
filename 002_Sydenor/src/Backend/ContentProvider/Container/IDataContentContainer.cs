/*
 * The non-generic marker lets containers be handled untyped; the covariant generic form exposes
 * typed content data.
 */
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public interface IDataContentContainer : IContentContainer { }

    public interface IDataContentContainer<out T> : IDataContentContainer, IContentContainer where T: IContentData
    {
        T Data { get; }
    }
}
