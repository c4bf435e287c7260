/*
 * Carries a push notification's success flag, optional error text and exception, and converts
 * implicitly to bool for direct testing.
 */
using System;

namespace Lanmerel.Keep.WebApi
{
    public class PushNotificationOutcome
    {
        public PushNotificationOutcome(bool outcome)
        {
            Outcome = outcome;
        }

        public bool Outcome { get; }

        public string ErrorMessaage { get; set; }

        public Exception Exception { get; set; }

        public static implicit operator bool(PushNotificationOutcome pushNotificationOutcome)
        {
            // Converting a null instance throws NullReferenceException.
            return pushNotificationOutcome.Outcome;
        }
    }
}
