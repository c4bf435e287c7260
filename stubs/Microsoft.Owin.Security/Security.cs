// Stands in for Microsoft.Owin.Security (Katana's authentication types, not served): AuthenticationTicket and
// AuthenticationProperties, the protected ticket format used for access and refresh tokens, and the
// token-provider contexts of Microsoft.Owin.Security.Infrastructure.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        const string IssuedKey = ".issued";
        const string ExpiresKey = ".expires";

        public AuthenticationProperties() : this(null) { }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public IDictionary<string, string> Dictionary { get; }

        public DateTimeOffset? IssuedUtc { get => GetDate(IssuedKey); set => SetDate(IssuedKey, value); }
        public DateTimeOffset? ExpiresUtc { get => GetDate(ExpiresKey); set => SetDate(ExpiresKey, value); }

        DateTimeOffset? GetDate(string key) =>
            Dictionary.TryGetValue(key, out var text) && DateTimeOffset.TryParseExact(text, "r", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value)
                ? value : (DateTimeOffset?)null;

        void SetDate(string key, DateTimeOffset? value)
        {
            if (value.HasValue)
                Dictionary[key] = value.Value.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
            else
                Dictionary.Remove(key);
        }
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }

        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
    }

    public interface ISecureDataFormat<TData>
    {
        string Protect(TData data);
        TData Unprotect(string protectedText);
    }
}

namespace Microsoft.Owin.Security.DataHandler
{
    // A ticket written to bytes, encrypted (AES) and signed (HMAC-SHA256) with this machine's key and the
    // purpose given, then base64url-encoded. Unprotect returns null for anything not made by Protect.
    public class TicketDataFormat : ISecureDataFormat<AuthenticationTicket>
    {
        readonly byte[] _purpose;

        public TicketDataFormat(string purpose)
        {
            _purpose = Encoding.UTF8.GetBytes(purpose);
        }

        public string Protect(AuthenticationTicket ticket)
        {
            byte[] plain;
            using (var memory = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memory, Encoding.UTF8, true))
                {
                    var identity = ticket.Identity;
                    writer.Write(identity.AuthenticationType ?? string.Empty);
                    writer.Write(identity.NameClaimType);
                    writer.Write(identity.RoleClaimType);
                    writer.Write(identity.Claims.Count());
                    foreach (var claim in identity.Claims)
                    {
                        writer.Write(claim.Type);
                        writer.Write(claim.Value);
                        writer.Write(claim.ValueType);
                        writer.Write(claim.Issuer);
                    }
                    writer.Write(ticket.Properties.Dictionary.Count);
                    foreach (var pair in ticket.Properties.Dictionary)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value ?? string.Empty);
                    }
                }
                plain = memory.ToArray();
            }

            using (var aes = Aes.Create())
            {
                aes.Key = MachineKey.Encryption;
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                var body = aes.IV.Concat(cipher).ToArray();
                return Base64UrlEncode(body.Concat(Sign(body)).ToArray());
            }
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            try
            {
                var data = Base64UrlDecode(protectedText);
                if (data.Length < 16 + 32)
                    return null;
                var body = data.Take(data.Length - 32).ToArray();
                var signature = data.Skip(data.Length - 32).ToArray();
                var expected = Sign(body);
                var diff = 0;
                for (var i = 0; i < 32; i++)
                    diff |= signature[i] ^ expected[i];
                if (diff != 0)
                    return null;

                byte[] plain;
                using (var aes = Aes.Create())
                {
                    aes.Key = MachineKey.Encryption;
                    aes.IV = body.Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                        plain = decryptor.TransformFinalBlock(body, 16, body.Length - 16);
                }

                using (var reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
                {
                    var authenticationType = reader.ReadString();
                    var identity = new ClaimsIdentity(authenticationType.Length == 0 ? null : authenticationType, reader.ReadString(), reader.ReadString());
                    for (var count = reader.ReadInt32(); count > 0; count--)
                        identity.AddClaim(new Claim(reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString()));
                    var properties = new Dictionary<string, string>(StringComparer.Ordinal);
                    for (var count = reader.ReadInt32(); count > 0; count--)
                        properties[reader.ReadString()] = reader.ReadString();
                    return new AuthenticationTicket(identity, new AuthenticationProperties(properties));
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is EndOfStreamException || e is ArgumentException)
            {
                return null;
            }
        }

        byte[] Sign(byte[] body)
        {
            using (var hmac = new HMACSHA256(MachineKey.Validation))
                return hmac.ComputeHash(_purpose.Concat(body).ToArray());
        }

        static string Base64UrlEncode(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static byte[] Base64UrlDecode(string text)
        {
            var s = (text ?? string.Empty).Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        // The host's data-protection key: made once per user and kept in local application data, so tokens
        // stay valid across restarts of the server (in memory only where that folder cannot be written).
        static class MachineKey
        {
            static readonly byte[] Key = Load();
            public static byte[] Encryption => Key.Take(32).ToArray();
            public static byte[] Validation => Key.Skip(32).ToArray();

            static byte[] Load()
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft.Owin.Security", "ticket.key");
                try
                {
                    if (File.Exists(path))
                    {
                        var stored = File.ReadAllBytes(path);
                        if (stored.Length == 64)
                            return stored;
                    }
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }

                var key = new byte[64];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(key);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, key);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                return key;
            }
        }
    }
}

namespace Microsoft.Owin.Security.Provider
{
    public abstract class BaseContext
    {
        protected BaseContext(IOwinContext context)
        {
            OwinContext = context;
        }

        public IOwinContext OwinContext { get; }
        public IOwinRequest Request => OwinContext.Request;
        public IOwinResponse Response => OwinContext.Response;
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    public interface IAuthenticationTokenProvider
    {
        void Create(AuthenticationTokenCreateContext context);
        Task CreateAsync(AuthenticationTokenCreateContext context);
        void Receive(AuthenticationTokenReceiveContext context);
        Task ReceiveAsync(AuthenticationTokenReceiveContext context);
    }

    public class AuthenticationTokenCreateContext : Provider.BaseContext
    {
        readonly ISecureDataFormat<AuthenticationTicket> _format;

        public AuthenticationTokenCreateContext(IOwinContext context, ISecureDataFormat<AuthenticationTicket> secureDataFormat, AuthenticationTicket ticket)
            : base(context)
        {
            _format = secureDataFormat;
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; }
        public string Token { get; private set; }

        public string SerializeTicket() => _format.Protect(Ticket);

        public void SetToken(string tokenValue)
        {
            Token = tokenValue ?? throw new ArgumentNullException(nameof(tokenValue));
        }
    }

    public class AuthenticationTokenReceiveContext : Provider.BaseContext
    {
        readonly ISecureDataFormat<AuthenticationTicket> _format;

        public AuthenticationTokenReceiveContext(IOwinContext context, ISecureDataFormat<AuthenticationTicket> secureDataFormat, string token)
            : base(context)
        {
            _format = secureDataFormat;
            Token = token;
        }

        public string Token { get; }
        public AuthenticationTicket Ticket { get; private set; }

        public void DeserializeTicket(string protectedData)
        {
            Ticket = _format.Unprotect(protectedData);
        }

        public void SetTicket(AuthenticationTicket ticket)
        {
            Ticket = ticket;
        }
    }
}
