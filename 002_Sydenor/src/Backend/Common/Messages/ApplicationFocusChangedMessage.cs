/*
 * Message that carries whether the application has focus, fixed at construction.
 */
namespace Sydenor.Backend.Common.Messages
{
    public class ApplicationFocusChangedMessage
    {
        public bool HasFocus { get; }
        public ApplicationFocusChangedMessage(bool focus)
        {
            HasFocus = focus;
        }
    }
}
