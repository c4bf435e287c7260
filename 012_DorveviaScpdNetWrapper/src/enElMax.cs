/*
 * Names three numeric limits; none is 0, so default(enElMax) has no name.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enElMax
    {
        MAX_ELALVL = 256,

        MAX_FLOORS_PER_ACR = 128,

        MAX_CABINS = 255
    };
}
