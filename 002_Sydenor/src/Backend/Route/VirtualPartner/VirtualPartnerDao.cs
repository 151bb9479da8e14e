/*
 * Saves and loads a route's virtual partner list as JSON under a key scoped to one user's id, with
 * one entry per route whose last key part is the route id followed by "_vp".
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class VirtualPartnerDao : BaseDao
    {
        private readonly string firebaseUid;
        
        public VirtualPartnerDao(string firebaseUid) : base(null)
        {
            this.firebaseUid = firebaseUid;
        }

        public System.Collections.Generic.List<VirtualPartnerData> Load(int routeId)
        {
            string key = GetKey(routeId);
            return storage.LoadJson<System.Collections.Generic.List<VirtualPartnerData>>(key);
        }

        public void Save(int routeId, System.Collections.Generic.List<VirtualPartnerData> vps)
        {
            string key = GetKey(routeId);
            storage.SaveJson(key, vps);
        }

        /// <summary>
        /// Deletes the user's whole virtual partners key, which removes every route's list at once.
        /// </summary>
        public override void RemoveAll()
        {
            string key = StorageManager.CreateUserKey(firebaseUid, "routes", "virtual_partners");
            storage.DeleteAll(key);
        }

        private string GetKey(int routeId)
        {
            return StorageManager.CreateUserKey(firebaseUid, "routes", "virtual_partners", $"{routeId}_vp");
        }
    }
}
