// Stands in for CryptoRandom (freakcode.Cryptography, not served): a System.Random whose Next(min, max) draws
// from the cryptographic random number generator.
using System;
using System.Security.Cryptography;

namespace freakcode.Cryptography
{
    public class CryptoRandom : Random
    {
        readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        // A uniform value in [minValue, maxValue); draws past the last whole multiple of the range are
        // redrawn so no value is favoured.
        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue)
                throw new ArgumentOutOfRangeException(nameof(minValue), "minValue must not be greater than maxValue.");
            if (minValue == maxValue)
                return minValue;
            var range = (ulong)((long)maxValue - minValue);
            var limit = uint.MaxValue + 1UL - (uint.MaxValue + 1UL) % range;
            var bytes = new byte[4];
            ulong value;
            do
            {
                _rng.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            return (int)(minValue + (long)(value % range));
        }
    }
}
