/*
 * Lists the resistor configuration names as static readonly strings, grouped by resistor value and
 * wiring style. Because they are readonly fields rather than constants, they cannot appear in
 * switch case labels or attribute arguments, and their values are read at run time.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public static class iStarResistorConfigs
    {
        /// <summary>
        /// Matching is on exact text: == on strings is ordinal and case-sensitive, so a value must
        /// match these character for character.
        /// </summary>
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_1K_DURAL_NONC = "1K Dual NO/NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_1K_SINGLE_SERIES_NC = "1K Single Series NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_1K_SINGLE_PARALLEL_NO = "1K Single Parallel NO";

        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_5K_DURAL_NONC = "5K Dual NO/NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_5K_SINGLE_SERIES_NC = "5K Single Series NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_5K_SINGLE_PARALLEL_NO = "5k Single Parallel NO";

        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_10K_DURAL_NONC = "10K Dual NO/NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_10K_SINGLE_SERIES_NC = "10K Single Series NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_10K_SINGLE_PARALLEL_NO = "10K Single Parallel NO";

        /// <summary>
        /// The unsupervised entries name no resistor value, unlike the groups above and below them.
        /// </summary>
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_UNSUPERVISED_NC = "Unsupervised NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_UNSUPERVISED_NO = "Unsupervised NO";

        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_1K2K_DOUBLE_NC = "1k/2k Double NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_68K18K_DOUBLE_NC = "6.8k/18k Double NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_68K18K_DOUBLE_NO = "6.8k/18k Double NO";

        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_200_10K_DOUBLE_NC = "200/10k Double NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_200_10K_DOUBLE_NO = "200/10k Double NO";

        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_1K_DOUBLE_NC = "1K Double NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_1K_DOUBLE_NO = "1K Double NO";

        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_10K_DOUBLE_NC = "10K Double NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_10K_DOUBLE_NO = "10K Double NO";

        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_5k_DOUBLE_NC = "5K Double NC";
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_5k_DOUBLE_NO = "5K Double NO";

        /// <summary>
        /// iStarInputInfo.ResistorConfig is a plain string, so nothing in the type system limits it
        /// to the values listed here.
        /// </summary>
        public static readonly string ISTAR_ATTRIBUTE_RESISTOR_CALIBRATABLE_DUAL_NCNO = "Calibratable Dual NO/NC";
    }
}
