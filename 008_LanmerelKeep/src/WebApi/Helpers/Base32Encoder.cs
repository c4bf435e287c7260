namespace System.Text
{
    /// <summary>
    /// RFC 4648 base32 (A-Z, 2-7) with '=' padding, as authenticator apps read an otpauth secret.
    /// </summary>
    public class Base32Encoder
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public string Encode(byte[] data)
        {
            var result = new StringBuilder((data.Length + 4) / 5 * 8);
            int buffer = 0, bits = 0;
            foreach (var b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    result.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            while (result.Length % 8 != 0)
                result.Append('=');
            return result.ToString();
        }
    }
}
