/*
 * Holds one HardwareMappingModel per named hardware kind, each in its own property, for 48
 * properties in all, the last being UnknownHardware. Every property is an independent reference
 * that starts null, and nothing here fills it in or checks that the counts in a model match the
 * lengths of its mapping arrays. There is no lookup by kind inside this class, so code that reads
 * a mapping must name the exact property, including spellings with underscores such as FnM5_2KInfo
 * and Ad300_RsdInfo. Adding a hardware kind means adding another property of the same type.
 */
namespace Lanmerel.Keep.Windows
{
    public class HardwareMappingsModel
    {
        public HardwareMappingModel FnM510InInfo { get; set; }
        public HardwareMappingModel FnM58RpInfo { get; set; }
        public HardwareMappingModel AperioHubInfo { get; set; }
        public HardwareMappingModel NdeGatewayInfo { get; set; }
        public HardwareMappingModel Pw6K1OutInfo { get; set; }
        public HardwareMappingModel FnM52SrpInfo { get; set; }
        public HardwareMappingModel FnM52S3SrpInfo { get; set; }
        public HardwareMappingModel Mr51EInfo { get; set; }
        public HardwareMappingModel Mr50Info { get; set; }
        public HardwareMappingModel Ep4502OnBoardInfo { get; set; }
        public HardwareMappingModel FnM516DoInfo { get; set; }
        public HardwareMappingModel Mr16OutInfo { get; set; }
        public HardwareMappingModel Pw6K1InInfo { get; set; }
        public HardwareMappingModel Pw5K1R1Info { get; set; }
        public HardwareMappingModel FnM516DorInfo { get; set; }
        public HardwareMappingModel Ep1501OnBoardInfo { get; set; }
        public HardwareMappingModel FnM5_2KInfo { get; set; }
        public HardwareMappingModel Mr52Info { get; set; }
        public HardwareMappingModel FnM52RpInfo { get; set; }
        public HardwareMappingModel Mr16InInfo { get; set; }
        public HardwareMappingModel Pim400Info { get; set; }
        public HardwareMappingModel Ad300_RsdInfo { get; set; }
        public HardwareMappingModel Pw6K1R2Info { get; set; }
        public HardwareMappingModel Ep1502OnBoardInfo { get; set; }
        public HardwareMappingModel Ac_1PInfo { get; set; }
        public HardwareMappingModel Ac_1Info { get; set; }
        public HardwareMappingModel FnNl4Info { get; set; }
        public HardwareMappingModel MS_ACSInfo { get; set; }
        public HardwareMappingModel MS_I8SInfo { get; set; }
        public HardwareMappingModel MS_R8SInfo { get; set; }
        public HardwareMappingModel Pro32R1Info { get; set; }
        public HardwareMappingModel Pro32R2Info { get; set; }
        public HardwareMappingModel Pro32InInfo { get; set; }
        public HardwareMappingModel Pro32OutInfo { get; set; }
        public HardwareMappingModel Pro42R2Info { get; set; }
        public HardwareMappingModel Pro42IcOnBoardInfo { get; set; }
        public HardwareMappingModel Lp1501OnBoardInfo { get; set; }
        public HardwareMappingModel Lp3202OnBoardInfo { get; set; }
        public HardwareMappingModel Lp4502OnBoardInfo { get; set; }
        public HardwareMappingModel Rim2EInfo { get; set; }
        public HardwareMappingModel EdgeG2Info { get; set; }
        public HardwareMappingModel AperioHub40Info { get; set; }
        public HardwareMappingModel VrinxInfo { get; set; }
        public HardwareMappingModel AperioHubGen5Info { get; set; }
        public HardwareMappingModel Mp4502OnBoardInfo { get; set; }
        public HardwareMappingModel Mp1502OnBoardInfo { get; set; }
        public HardwareMappingModel Mp1501OnBoardInfo { get; set; }
        /// <summary>
        /// Holds the same shape as the other properties; this class does not decide which hardware
        /// falls into this slot.
        /// </summary>
        public HardwareMappingModel UnknownHardware { get; set; }
    }
}
