/*
 * Base for status bar entries: it holds the root's responsive element and the list of navigable
 * elements, which each subclass fills in.
 */
using System.Collections.Generic;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
  public abstract class StatusBarItem : UitkTemplateScript
  {
    public ResponsiveElement ResponsiveElement { get; }

    public List<VisualElement> NavigableElements { get; protected set; }

    protected StatusBarItem(VisualElement root)
      : base(root)
    {
      ResponsiveElement = root.Q<ResponsiveElement>();

      // A missing element is only logged, and construction goes on with a null property.
      if (ResponsiveElement == null)
      {
        Log.Error($"{nameof(StatusBarItem)} must contain element of type {nameof(ResponsiveElement)}!");
      }
    }
  }
}
