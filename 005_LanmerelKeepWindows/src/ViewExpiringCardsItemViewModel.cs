/*
 * Holds the five text values of one expiring-card row, copied from the constructor arguments as
 * given. The activation and expiry values stay strings and are not parsed or checked.
 */
using System;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ViewExpiringCardsItemViewModel : BaseViewModel<object>
    {
        public string ActiveOn { get; set; }
        public string ExpiresOn { get; set; }

        public string commonName { get; set; }
        public string DisplayCardNumber { get; set; }
        public string EncodedCardNumber { get; set; }
        public ViewExpiringCardsItemViewModel(String name, string displayCardNumber, string encodedCardNo, string activeOn, string expiresOn)
        {
            ActiveOn = activeOn;
            ExpiresOn = expiresOn;
            commonName = name;
            DisplayCardNumber = displayCardNumber;
            EncodedCardNumber = encodedCardNo;
        }
    }
}
