using PeldaRia.UI;
using PeldaRia.Utils;

namespace Sydenor.UI.Common.Responsive
{
    /// <summary>
    /// Responsive strategy of view collapse on small screens by switching to the alternative height that is defined in
    /// the view.
    /// </summary>
    /// <typeparam name="T">Type of the view, implements <see cref="UIRect" /> and
    /// <see cref="ISupportCompactHeight" />.</typeparam>
    public class UseAlternativeHeight<T> : SpaceSavingStrategy where T : UIRect, ISupportCompactHeight
    {
        /// <summary>
        /// The view supplies both heights; this strategy only switches between them.
        /// </summary>
        private readonly T view;

        public UseAlternativeHeight(T view)
        {
            this.view = view;
        }

        public override void TurnOff()
        {
            // Restores the normal height when space saving is turned off.
            view.Height = view.PreferredHeight;
        }

        public override void TurnOn()
        {
            view.Height = view.CompactHeight;
        }
    }

    /// <summary>
    /// Responsive strategy of widget collapse on small screens by hiding it.
    /// </summary>
    public class HideWidget : SpaceSavingStrategy
    {
        private readonly UIRect view;

        public HideWidget(UIRect view)
        {
            this.view = view;
        }

        public override void TurnOff()
        {
            // Turning the strategy off shows the widget again; on hides it.
            view.Active = true;
        }

        public override void TurnOn()
        {
            view.Active = false;
        }
    }

    /// <summary>
    /// Responsive strategy of complex component collapse on small screens. Wraps an inner array of different elementary strategies
    /// and makes them behave in sync.
    /// </summary>
    public class MultiStrategy : SpaceSavingStrategy
    {
        private readonly SpaceSavingStrategy[] strategies;

        /// <summary>
        /// Strategies are applied in array order; an empty array makes both calls do nothing.
        /// </summary>
        public MultiStrategy(params SpaceSavingStrategy[] strategies)
        {
            this.strategies = strategies;
        }

        public override void TurnOff()
        {
            strategies.ForEach(x => x.TurnOff());
        }

        public override void TurnOn()
        {
            strategies.ForEach(x => x.TurnOn());
        }
    }
}
