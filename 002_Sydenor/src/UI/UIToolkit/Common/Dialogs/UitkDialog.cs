/*
 * Base for UI Toolkit dialogs. Subclasses supply Root, and the code that shows a dialog supplies
 * CloseActionInternal, which Close calls. ReScan translates the content and, once Root has a
 * parent, builds focus navigation over that parent with cancel routed to OnEscape.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs {
  public abstract class UitkDialog {
    /// <summary>
    /// Every field is nullable, so a style can set only some of them.
    /// </summary>
    public struct PlacementStyle {
      public Color? OverlayColor;
      public Color? BackgroundColor;
      public Justify? Alignment;
      public float? VerticalPadding;
    }

    public abstract VisualElement Root { get; }
    public virtual PlacementStyle Style { get; set; }
    public string Id { get; set; }

    private VisualElement ExtendedRoot => Root.parent;

    public UitkNavigation Navigation { get; private set; }

    public Action CloseActionInternal { get; set; }
    public TaskCompletionSource<object> Lifetime { get; private set; } = new TaskCompletionSource<object>();
    public object DialogResult { get; set; }

    public void Close() => CloseActionInternal?.Invoke();
    /// <summary>
    /// The result is stored before the close callback runs, so that callback can read DialogResult.
    /// </summary>
    public void Close(object result) {
      DialogResult = result;
      CloseActionInternal?.Invoke();
    }

    public virtual void OnClose() {
      // Relies on ReScan having created Navigation.
      Navigation.TearDown();
    }
    public virtual void OnEscape() { }

    protected Button CloseButton => ExtendedRoot?.Q<Button>("CloseButton");

    protected virtual void SetUpNavigation(UitkNavigation navigation) {
      AutomaticNavigation(navigation);
    }

    public void ReScan() {
      UitkScreen.AutomaticTranslation(Root);

      if (ExtendedRoot == null) {
        return;
      }

      // Navigation is created once per dialog, so repeated ReScan calls don't add more OnEscape
      // handlers.
      if (Navigation == null) {
        Navigation = new UitkNavigation(ExtendedRoot);
        Navigation.OnCancelPressed += OnEscape;
      }

      SetUpNavigation(Navigation);

      Navigation.SetUp(ExtendedRoot);
      Navigation.FocusDefault();
    }

    protected void AutomaticNavigation(UitkNavigation navigation) {
      var closeButton = CloseButton;

      // Each focusable element gets left, right and up links within Root with the close button as
      // an extra target, and down links within Root only. The close button links to all of these
      // elements.
      var elements = Root.Query().Where(x => x.focusable).ToList();
      foreach (var e in elements) {
        e.Navigation(navigation)
          .Left(Root, closeButton)
          .Right(Root, closeButton)
          .Up(Root, closeButton)
          .Down(Root);
      }

      closeButton?.Navigation(navigation)
          .Left(elements)
          .Right(elements)
          .Up(elements)
          .Down(elements);

      // Default focus goes through the elements in query order, with the close button last.
      Navigation.Default = elements.Append(closeButton).ToList();
    }
  }
}
