/*
 * Feeds riders into the RacersListView on the same object. SetItems builds a fresh data source
 * using the current leader uid and external flag, copies the riders in, reloads the view and asks
 * it to reselect. Set GroupRideLeaderFirebaseUid and IsExternal before calling SetItems, because
 * their values are captured there.
 */
using Sydenor.Backend.Event.Model;
using PeldaRia.UI.Controller;
using System.Collections.Generic;

namespace Sydenor.UI.Event.StartList
{
    public class RacersListViewController : ViewController
    {
        private RacersListView view = null!;
        public string GroupRideLeaderFirebaseUid { get; set; } = string.Empty;

        public bool IsExternal { get; set; }
        public List<EventRider> Data
        {
            get => ((RacersDataSource)view.DataSource).Data;
            set => ((RacersDataSource)view.DataSource).Data = value;
        }

        public const int PageSize = 10;

        protected override void Awake()
        {
            base.Awake();

            view = base.GetComponent<RacersListView>();
        }

        public void SetItems(IEnumerable<EventRider> racers)
        {
            view.DataSource = new RacersDataSource(GroupRideLeaderFirebaseUid, IsExternal);
            Data.Clear();
            Data.AddRange(racers);
            view.ReloadData();
            view.NeedReselectLastItem = true;
        }
    }
}
