/*
 * Outcome codes for delivery and communication; Unknown is zero, the enum default.
 */
namespace Lanmerel.Keep.Dorvevia.Messages
{
    public enum CommandDeliveryStatusEnum
    {
        Failed = 1, 
        Ok = 2,
        Rejected = 3
    }

    public enum CommunicationStatusEnum
    {
        Unknown = 0, 
        Failed = 1, 
        Ok = 2
    }
}
