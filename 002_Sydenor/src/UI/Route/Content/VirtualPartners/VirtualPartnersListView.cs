/*
 * Scrollable list of virtual partners that loads more data when the user scrolls to the bottom.
 * The controller is attached in Awake. In Start, the data source is built from the controller's
 * settings and the first page is requested. Update then requests the next page once each time the
 * view reaches the bottom.
 */
using Sydenor.UI.Common.Factories;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Route.Content.VirtualPartners
{
    public class VirtualPartnersListView : UIListView
    {
        /// <summary>
        /// Starts true so the bottom position does not trigger a second request while the first
        /// page is pending. It is set back to false only after the view scrolls away from the
        /// bottom.
        /// </summary>
        private bool endOfListTriggered = true;

        public VirtualPartnersListViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<VirtualPartnersListViewController>();
        }

        protected override void Start()
        {
            base.Start();
            DataSource = new VirtualPartnersDataSource(Controller.UnitSystem, Controller.OtherRidersPowerUnit, Controller.IndicateSelected);
            Controller.LoadNextPage();
        }

        protected override void Update()
        {
            base.Update();
            // Paging is not checked at all until the controller reports UpdatedList.
            if (!Controller.UpdatedList)
            {
                return;
            }

            // A normalized y of about 0 means the view is scrolled to the bottom.
            if (this.ScrollRectComponent.normalizedPosition.y < float.Epsilon)
            {
                if (!endOfListTriggered)
                {
                    Controller.LoadNextPage();
                    endOfListTriggered = true;
                }
            }
            else if (this.ScrollRectComponent.normalizedPosition.y > float.Epsilon)
            {
                if (endOfListTriggered)
                {
                    endOfListTriggered = false;
                }
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            OnItemSelected.AddListener(Controller.ItemSelected);
            SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }

        protected override void OnDestroy()
        {
            // Removes the listener added in Initialize, so the controller gets no selection events
            // from a destroyed list.
            OnItemSelected.RemoveListener(Controller.ItemSelected);
        }
    }
}
