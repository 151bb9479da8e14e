/*
 * AR model categories, numbered from 1, so the default value 0 has no name.
 */
namespace PeldaRia.AR
{
    public enum ARModelCategory
    {
        Body = 1,
        Helm = 2,
        Glasses = 3,
        Boots = 4,
        Bike = 5
    }
}
