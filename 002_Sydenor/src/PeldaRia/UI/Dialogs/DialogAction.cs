using System;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// A button of a dialog: its title, its look, what it does, and a name for its game object.
    /// </summary>
    public class DialogAction
    {
        public DialogAction(string title, DialogActionStyle style, Action action, string name = null)
        {
            Title = title;
            Style = style;
            Action = action;
            Name = name ?? title;
        }

        public string Title { get; }

        public DialogActionStyle Style { get; }

        public Action Action { get; }

        public string Name { get; }
    }
}
