/*
 * Cardholder group settings: an enabled flag and per-feature flags (IsOp2Enabled, IsOp3Enabled,
 * relay toggle, tracking bypass and re-entry block, group PIN, lockdown, aux, lock bypass). It
 * also holds an encrypted group PIN string, an optional numeric PIN and the access rights, which
 * have no initializer and so stay null until set.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class CardholderGroupInfo : BaseInfo
    {
        public Boolean IsEnabled { get; set; }
        public Boolean IsOp2Enabled { get; set; }
        public Boolean IsOp3Enabled { get; set; }
        public Boolean IsToggleRelayEnabled { get; set; }
        public Boolean IsTrackingBypassEnabled { get; set; }
        public Boolean IsGroupPinEnabled { get; set; }
        public String GroupPinEncrypted { get; set; }
        public Boolean IsTrackingBlockReEntryEnabled { get; set; }
        public Boolean IsLockdownEnabled { get; set; }
        public Boolean IsLockdownClearEnabled { get; set; }
        public Boolean IsLockdownBypassEnabled { get; set; }
        public Boolean IsAuxEnabled { get; set; }
        public Boolean IsLockBypassEnabled { get; set; }

        public Int64? PIN { get; set; }

        public CardholderGroupAccessRightItem[] AccessRights { get; set; }
    }
}
