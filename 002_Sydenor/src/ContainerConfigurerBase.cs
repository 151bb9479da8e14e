using Caliburn.Micro;

namespace Sydenor
{
    /// <summary>
    /// One part of the app's set-up: Configure registers its services, Start runs once all parts are
    /// configured, Quitting when the app ends.
    /// </summary>
    public abstract class ContainerConfigurerBase
    {
        public abstract void Configure(SimpleContainer container);

        public virtual void Start(SimpleContainer container)
        {
        }

        public virtual void Quitting(SimpleContainer container)
        {
        }
    }
}
