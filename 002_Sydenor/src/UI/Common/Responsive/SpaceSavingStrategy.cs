/*
 * Pairs an action that shrinks a view when space is short with one that restores it.
 * UseAlternativeWidth switches a view between its CompactWidth and PreferredWidth. CustomStrategy
 * runs caller-supplied delegates; a null delegate is simply skipped.
 */
using System;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Responsive
{
    public abstract class SpaceSavingStrategy
    {
        public abstract void TurnOn();
        public abstract void TurnOff();
    }
    
    public class UseAlternativeWidth<T> : SpaceSavingStrategy
        where T : UIRect, ISupportCompactWidth
    {
        private readonly T view;

        public UseAlternativeWidth(T view)
        {
            this.view = view;
        }
        
        public override void TurnOff() => view.Width = view.PreferredWidth;

        public override void TurnOn() => view.Width = view.CompactWidth;
    }

    public class CustomStrategy : SpaceSavingStrategy
    {
        private readonly Action on;
        private readonly Action off;

        public CustomStrategy(Action on, Action off)
        {
            this.on = on;
            this.off = off;
        }

        public override void TurnOff() => off?.Invoke();

        public override void TurnOn() => on?.Invoke();
    }
}
