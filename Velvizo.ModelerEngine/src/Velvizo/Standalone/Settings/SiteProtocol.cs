/*
 * Site connection protocols: Http is 0 and so the default, Https is 1.
 */
using System.Security;
using System.Xml.Serialization;

namespace Velvizo.Standalone.Settings {
    public enum SiteProtocol {
        Http = 0,
        Https = 1
    }
}
