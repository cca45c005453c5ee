/*
 * LoginController checks SSO by MFP id and every other mode by username and password.
 */
using System.Web;

namespace DaltaRix.Models
{
    public enum AuthType
    {
        Default,
        Preset,
        SSO,
        SecureAuth
    }
}
