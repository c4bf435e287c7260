using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ExtendCardExpiryRequest
    {
        public DateTime ExpiresBefore { get; set; }
        public DateTime ExpiredAfter { get; set; }
        public DateTime ExpiredFromDate { get; set; }
        public DateTime ExpiredEndDate { get; set; }
        public DateTime NewExpiryDate { get; set; }
        public bool TrialRun { get; set; }
        public bool Disable { get; set; }
        public string PersonSearchQuery { get; set; }
    }

    public class ExtendCardExpiryResponse
    {
        public int CardsUpdated { get; set; }
        public bool TrialRun { get; set; }
        public TimeSpan ElapsedTime { get; set; }
    }
}
