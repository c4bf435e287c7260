using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class SmtpSettings
    {
        public string SmtpHost { get; set; }
        public int Port { get; set; }
        public SecureSocketOptions SecureSocketOptions { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FromName { get; set; }
        public string FromAddress { get; set; }
    }
}
