/*
 * Handles sign-in in four ways: a form post with username and password, an MFP single sign-on id,
 * an app page chosen by route, and an encrypted link whose decrypted text carries a user code and
 * password. Each entry point first redirects to Home if a session already exists. Otherwise it
 * stores the MFP API key from MfpManager in Session. Every credential check goes through
 * IsValidLogin, which delegates to GARTEVIOAuthManager and may also bind the MFP auth id to the
 * username.
 */
using DaltaRix.Constants;
using DaltaRix.Managers;
using DaltaRix.Models;
using GarrerelConnector.Helpers;
using System;
using System.Web.Mvc;

namespace DaltaRix.Controllers
{
    [AllowAnonymous]
    public class LoginController : Controller
    {
        public ActionResult Index(string mfpAuthID)
        {
            // A Token in Session marks a signed-in session, so the login page is skipped.
            if (Session[Const.Token] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            Session[MFP.APIKey] = new MfpManager().GetApiKey();
            ViewBag.MFPAuthID = mfpAuthID;

            return View();
        }

        [Route("Login/App/{index?}")]
        public ActionResult App(string index)
        {
            if (Session[Const.Token] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            Session[MFP.APIKey] = new MfpManager().GetApiKey();
            // The view name is "App" plus the route segment. For example, /Login/App/2 renders the
            // view App2.
            return View("App" + index);
            
        }

        public ActionResult SSO()
        {
            if (Session[Const.Token] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            Session[MFP.APIKey] = new MfpManager().GetApiKey();
            return View();
        }

        /// <summary>
        /// The d query value is the token produced by HomeController.EncryptText.
        /// </summary>
        [Route("Login/App")]
        public ActionResult SecureAuth(string d)
        {
            // This entry checks Request.IsAuthenticated, not the Session token that the other
            // entries check.
            if (Request.IsAuthenticated)
            { 
                return RedirectToAction("Index", "Home"); 
            }
            Session[MFP.APIKey] = new MfpManager().GetApiKey();
            
            if(string.IsNullOrEmpty(d))
            {
                return View("App");
            }

            try
            {
                var decryptedStr = Encryptor.Decrypt(d);
                // The text is split on "||". The first part is the user code and the rest is
                // rejoined, so "abc||p||w" gives code abc and password p||w. Fewer than two parts
                // counts as a failed login.
                var credentials = decryptedStr.Split(new string[] { "||" }, StringSplitOptions.None);

                if (credentials.Length < 2)
                {
                    throw new Exception();
                }

                var mfpDmCode = credentials[0];
                var mfpDmPassword = string.Join("||", credentials, 1, credentials.Length - 1);

                var login = new Login()
                {
                    AuthType = AuthType.SecureAuth,
                    Username = mfpDmCode,
                    Password = mfpDmPassword
                };

                var valid = IsValidLogin(login);
                if (valid)
                {
                    return RedirectToAction("Index", "Home");
                }
                else
                {
                    throw new Exception();
                }
                
            }
            catch (Exception)
            {
                // Every failure, including a decryption error, shows the same generic message and
                // returns to the login page.
                TempData[Const.Message] = new Tuple<string, string>(Msg.NoLoginSessionFailed, Const.Error);
                return RedirectToAction("Index", "Login");
            }
        }

        [HttpPost]
        public ActionResult Index(Login model)
        {
            ViewBag.MFPAuthID = model.MFPAuthID;
            // An SSO post needs an MFP auth id. Without one, the user is sent back to the login
            // page with no message.
            if (model.AuthType == AuthType.SSO)
            {
                if (string.IsNullOrEmpty(model.MFPAuthID))
                {
                    return RedirectToAction("Index", "Login");
                }
            }

            bool valid = IsValidLogin(model);
            if (valid)
            {
                return RedirectToAction("Index", "Home");
            }
            else
            {
                TempData[Const.Message] = new Tuple<string, string>(Msg.InvalidCredentials, Const.Error);
                // The form is shown again with the posted model.
                return View(model);
            }
        }

        public ActionResult Logout()
        {
            var manager = new GARTEVIOAuthManager();
            manager.SignOut();

            return RedirectToAction("Index", "Login");
        }

        private bool IsValidLogin(Login model)
        {
            var manager = new GARTEVIOAuthManager();
            bool valid;
            // Every type except SSO signs in with username and password, and so does any unlisted
            // value.
            switch (model.AuthType)
            {
                case AuthType.SSO:
                    valid = manager.SignIn_SSO(model.MFPAuthID);
                    break;
                case AuthType.Default:
                case AuthType.Preset:
                case AuthType.SecureAuth:
                default:
                    valid = manager.SignIn(model.Username, model.Password);
                    break;
            }

            // For non-SSO logins that came with an MFP auth id, the username is bound to that id.
            // This runs whether or not sign-in succeeded.
            if (model.AuthType != AuthType.SSO)
            {
                if (!string.IsNullOrEmpty(model.MFPAuthID))
                {
                    //Bind MFP Auth
                    manager.BindMFPAuth(model.Username, model.MFPAuthID);
                }
            }
            return valid;
        }
    }
}
