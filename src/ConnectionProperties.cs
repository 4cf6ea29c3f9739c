namespace ExchangeAnalytics
{
    /// <summary>
    /// The sign-in: an email address and its password. The alias is the part before '@' and the
    /// suffix is '@' and the domain, so that alias + EmailSuffix is an address of that domain.
    /// </summary>
    public class ConnectionProperties
    {
        public readonly string EMAILEXAMPLE = "alias@example.com";

        public string EmailAddress { get; set; }
        public string Password { get; set; }

        public string EmailAlias
        {
            get { return this.EmailAddress.Split('@')[0]; }
        }

        public string EmailSuffix
        {
            get { return this.EmailAddress.Substring(this.EmailAlias.Length); }
        }
    }
}
