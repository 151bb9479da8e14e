using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
   /// <summary>
   /// The highlight frame. It expects a UINavigation on its direct parent transform.
   /// </summary>
   public abstract class UINavigationContainer : UIView
   {
      public virtual bool Animate { get;} = true;
      
      public abstract void SetBordersWithRadius(UIView item = null);

      protected override void Initialize()
      {
         base.Initialize();
         // The frame takes no raycasts, so clicks pass through to the control under it.
         RaycastTarget = false;
      }

      protected UINavigation GetNavigation()
      {
         var parent = transform.parent;
         return parent ? parent.GetComponent<UINavigation>() : null;
      }

      /// <summary>
      /// Returns the item which the navigation container should frame, based on the currently selected item.
      /// </summary>
      public virtual UIRect TargetUIItem()
      {
         // GetNavigation returns null when the parent has no UINavigation, and this line then
         // throws.
         var current = GetNavigation().Selected?.Rect;

         if (current is INavigationTargetView targetView)
         {
            return targetView.NavigationTarget;
         }

         return current;
      }

      /// <summary>
      /// Uses the given item's radius, or else the target item's. Gives zero when neither is a
      /// view.
      /// </summary>
      protected virtual Vector4 GetCornerRadius(UIView item = null)
         => (item != null ? item : TargetUIItem()) is UIView uiView
            ? uiView.CornerRadius
            : item
               ? item.CornerRadius : Vector4.zero;

      /// <summary>
      /// This method is called before the navigation container is moved to the currently selected item.
      /// </summary>
      public virtual bool BeforeContainerMove(Node node)
      {
         SetBordersWithRadius();
         return true;
      }

      /// <summary>
      /// This method is called when a node is added to the navigation
      /// </summary>
      public virtual void InitSubItems(Node node) { }

      public virtual Vector2 GetTargetUIPosition(UIRect screen)
      {
         // When the lookup fails, the position is whatever TryGetPositionInParent wrote to its out
         // value.
         TargetUIItem().TryGetPositionInParent(screen, out Vector2 position);
         return position;
      }

      public virtual void OnFocus(Node node) {}

      public virtual void OnDefocus(Node node) {}
   }
}
