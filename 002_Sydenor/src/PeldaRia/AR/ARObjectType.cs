/*
 * AR object kinds, numbered implicitly from Sign at 0 to Custom at 6.
 */
namespace PeldaRia.AR
{
    public enum ARObjectType
    {
        Sign, Box, Sphere, SplitGate, FinishGate, Bariccade, Custom
    }
}
