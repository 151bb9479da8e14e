/*
 * Kinds of miscellaneous DAO data; CustomerCareContact is the only member.
 */
namespace Sydenor.Backend.Common.Misc
{
    public enum MiscDaoDataType { CustomerCareContact }
}
