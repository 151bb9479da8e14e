/*
 * Fluent update contract: each With method takes a value, nullable except the language string, and
 * returns a UserProfileUpdateContractBuilder, while Done returns a bool.
 */
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User.Model
{
    public interface IUserProfileUpdater
    {
        UserProfileUpdateContractBuilder WithFtp(double? ftp);
        UserProfileUpdateContractBuilder WithWeight(double? weight);
        UserProfileUpdateContractBuilder WithGender(UserGender? gender);
        UserProfileUpdateContractBuilder WithLanguage(string            lang);
        UserProfileUpdateContractBuilder WithUnitSystem(UnitSystem? unitSystem);
        bool Done();
    }
}
