/*
 * Declares a subclass that adds no members; everything comes from IsonasRCInfo.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasRC03Info : IsonasRCInfo
    {
        /// <summary>
        /// Runs only the base parameterless constructor.
        /// </summary>
        public IsonasRC03Info() : base()
        {
        }
    }
}
