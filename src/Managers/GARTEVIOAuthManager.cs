/*
 * Signs a user in to the fax service by password or by MFP authorisation ID, and both paths go
 * through one private routine. That routine posts the grant to the OAuth endpoint and stores the
 * access token in the session before it requests the user's details. It then stores the user and
 * sets the auth cookie. A failure at either request returns false and leaves no token in the
 * session.
 */
using DaltaRix.Constants;
using DaltaRix.Helpers;
using DaltaRix.Models;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;

namespace DaltaRix.Managers
{
    /// <summary>
    /// Signs in against the fax service: keeps its access token and the user's details in the
    /// session and sets the forms authentication cookie.
    /// </summary>
    public class GARTEVIOAuthManager
    {
        public bool SignIn(string username, string password)
        {
            return SignIn(username, new { grant_type = "password", username, password });
        }

        public bool SignIn_SSO(string mfpAuthID)
        {
            return SignIn(mfpAuthID, new { grant_type = "mfp", mfpAuthID });
        }

        public void BindMFPAuth(string username, string mfpAuthID)
        {
            // Only a signed-in user can bind the MFP account to itself.
            if (HttpContext.Current.Session[Const.Token] != null)
            {
                RequestHelper.Execute_GARTEVIO<object>(GARTEVIO.URL.BindMfpAuth, new { username, mfpAuthID });
            }
        }

        public void SignOut()
        {
            FormsAuthentication.SignOut();
            HttpContext.Current.Session.Clear();
        }

        private bool SignIn(string name, object grant)
        {
            var session = HttpContext.Current.Session;
            var token = RequestHelper.Execute_GARTEVIO<Dictionary<string, string>>(GARTEVIO.URL.OAuth, grant);

            // A null response, or one without access_token, is a failure and leaves the session
            // unchanged.
            if (token == null || !token.TryGetValue("access_token", out var accessToken))
            {
                return false;
            }

            session[Const.Token] = accessToken;
            var user = RequestHelper.Execute_GARTEVIO<User>(GARTEVIO.URL.UserDetails, null);

            if (user == null)
            {
                // Removes the token stored above, so a failed details request leaves nothing for
                // BindMFPAuth's signed-in check to find.
                session[Const.Token] = null;
                return false;
            }

            session[Const.User] = user;
            // Sets a non-persistent cookie named by the username or the MFP ID, whichever the
            // caller passed.
            FormsAuthentication.SetAuthCookie(name, false);
            return true;
        }
    }
}
