/*
 * Immutable description of how to reach a server: either directly or through a proxy host and
 * port, with credentials when the proxy needs them. The constructor logs which mode was chosen
 * through the shared Logger instance, if it exists. Equals and GetHashCode both cover all six
 * properties, so equal settings hash equally.
 */
using CSharpUtils.Logger;

namespace CSharpUtils.WebSocketUtils.ProxyDetector
{
    public readonly struct ProxySettings
    {
        #region Public Properties
        public string Host { get; }
        public int PortNumber { get; }
        public bool IsDirectConnection { get; }
        public string Username { get; }
        public string Password { get; }
        public bool IsProxyProtected { get; }

        #endregion

        /// <summary>
        /// A direct connection needs only the flag; other values default to port 443, empty strings
        /// and no protection.
        /// </summary>
        public ProxySettings(bool isDirectConnection, string host = "", int portNumber = 443, string username = "", string password = "", bool isProxyProtected = false)
        {
            IsDirectConnection = isDirectConnection;
            Host = host;
            PortNumber = portNumber;
            Username = username;
            Password = password;
            IsProxyProtected = isProxyProtected;
            if (IsDirectConnection)
            {
                Logger.Logger.Instance?.Info("Direct connection detected");
            }
            else
            {
                Logger.Logger.Instance?.Info("Proxy connection detected");
            }
        }

        public override bool Equals(object obj)
        {
            // The exact-type check rejects boxed values of any other type before the unboxing cast
            // below.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ProxySettings other = (ProxySettings)obj;
            // String properties are compared with string.Equals, which is ordinal and
            // case-sensitive.
            return Host.Equals(other.Host) && PortNumber == other.PortNumber && IsDirectConnection == other.IsDirectConnection &&
                   IsProxyProtected == other.IsProxyProtected && Username.Equals(other.Username) && Password.Equals(other.Password);
        }

        public override int GetHashCode()
        {
            // Starts from 17 * 23 = 391, then for each field multiplies the running value by 23
            // and adds that field's hash; overflow wraps around under C#'s default unchecked
            // arithmetic.
            return ((((((17 * 23) + Host.GetHashCode()) * 23 + PortNumber.GetHashCode()) * 23 + IsDirectConnection.GetHashCode())
                * 23 + Username.GetHashCode()) * 23 + Password.GetHashCode()) * 23 + IsProxyProtected.GetHashCode();
        }
    }
}
