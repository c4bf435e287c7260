/*
 * Declares four named values for reader peripheral types.
 */
namespace Lanmerel.Keep.WebApi.Wrapper
{
    public enum ReaderPeripheralTypes
    {
        Rex,
        Contact,
        Strike,
        Slave
    }
}
