/*
 * Lists the proxy modes an FTP connection can be configured to use.
 */
using System.ServiceModel;

using Telrino.Classes;

namespace Telrino.Configuration
{
    public enum FtpProxyType
    {
        /// <summary>
        /// Values are implicit, so None is 0 and the default.
        /// </summary>
        None, Socks4, Socks5, Tunnel, UserNoLogin, UserAfterLogin
    }
}
