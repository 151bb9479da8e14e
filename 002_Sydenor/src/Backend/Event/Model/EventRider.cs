/*
 * Copies a rider's contract data into a read-only rider: identity, names, team, avatar, country,
 * FTP, gender, age and jersey colour.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Event.Model {
    public class EventRider {
        public string FirebaseUid { get; }
        public string UserName { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string TeamName { get; }
        public string AvatarUrl { get; }
        public string CountryCode { get; }
        public double Ftp { get; }
        public UserGender Gender { get; }
        public int Age { get; }
        public string JerseyColor { get; }

        public EventRider(EventRiderData container) {
            FirebaseUid = container.FirebaseUid;
            UserName = container.UserName;
            FirstName = container.FirstName;
            LastName = container.LastName;
            TeamName = container.TeamName;
            AvatarUrl = container.AvatarUrl;
            CountryCode = container.CountryCode;
            // FTP is kept as a double exactly as the contract gives it.
            Ftp = container.Ftp;
            // Gender is mapped through ToSydenorGender.
            Gender = container.Gender.ToSydenorGender();
            Age = container.Age;
            JerseyColor = container.JerseyColor;
        }
    }
}
