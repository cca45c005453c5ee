/*
 * Sign-in tests drive the app over HTTP through Client and judge each step by the path the
 * response ends on and the text of its body. They cover the anonymous redirect, password sign-in,
 * SSO binding, the encrypted link, the preset form and sign-out. Xunit runs every test in the
 * collection named app one at a time rather than in parallel.
 */
using DaltaRix.Constants;
using System.Text.RegularExpressions;
using Xunit;

namespace DaltaRix.Tests
{
    [Collection("app")]
    public class LoginTests
    {
        [Fact]
        public void AnonymousHomeGoesToTheSignInForm()
        {
            // A new Client carries no session, so asking for /Home has to land under /Login.
            var page = new Client().Get("/Home");

            Assert.StartsWith("/Login", page.Path);
            // The password input's name attribute tells the sign-in form apart from any other page
            // under /Login.
            Assert.Contains("name=\"Password\"", page.Body);
        }

        [Fact]
        public void SignInWithPassword()
        {
            var client = new Client();
            // Post takes alternating keys and values, so this sends Username=alice, Password=nope
            // and AuthType=Default.
            var wrong = client.Post("/Login", "Username", "alice", "Password", "nope", "AuthType", "Default");
            Assert.Contains(Msg.InvalidCredentials, wrong.Body);

            Assert.Equal("/", client.Post("/Login", "Username", "alice", "Password", "alice-pass", "AuthType", "Default").Path);
            // After a good sign-in, the same Client asking for /Login is sent to the root, which
            // shows the session is kept between calls.
            Assert.Equal("/", client.Get("/Login").Path);
        }

        [Fact]
        public void SsoOfAnUnboundAccountBindsItAtThePasswordSignIn()
        {
            var client = new Client();
            // The SSO page's body names mfpcommon/GetLoginUser, the device call it uses to learn
            // the signed-in user.
            Assert.Contains("mfpcommon/GetLoginUser", client.Get("/Login/SSO").Body);
            // An empty MFPAuthID is sent back to the sign-in page at once.
            Assert.Equal("/Login", client.Post("/Login", "AuthType", "SSO", "MFPAuthID", "").Path);
            // Client.Mfp calls the device endpoint directly, and group 1 holds the text between
            // the quotes after "UserID":.
            var user = Regex.Match(Client.Mfp("mfpcommon/GetLoginUser"), "\"UserID\":\"(.+?)\"").Groups[1].Value;

            var unbound = client.Post("/Login", "AuthType", "SSO", "MFPAuthID", user);
            Assert.Contains(Msg.InvalidCredentials, unbound.Body);
            // The failed page puts the unbound ID into an MFPAuthID field, so the next password
            // sign-in on that form carries it.
            Assert.Contains("name=\"MFPAuthID\" value=\"" + user + "\"", unbound.Body);
            // A password sign-in as bob that carries the device ID binds that ID to bob.
            Assert.Equal("/", client.Post("/Login", "Username", "bob", "Password", "bob-pass", "AuthType", "Default", "MFPAuthID", user).Path);

            // A fresh Client with no session of its own proves that the binding, not a cookie,
            // lets SSO succeed.
            var again = new Client();
            again.Get("/Login/SSO");
            Assert.Equal("/", again.Post("/Login", "AuthType", "SSO", "MFPAuthID", user).Path);
        }

        [Fact]
        public void EncryptedLinkSignsIn()
        {
            var tool = new Client().Post("/Home/EncryptText", "name", "alice", "password", "alice-pass");
            // The capture drops Client.App and keeps the relative link from /login/app?d= onward,
            // so a new Client can request it.
            var link = Regex.Match(tool.Body, "href=\"" + Client.App + "(/login/app\\?d=[^\"]+)\"").Groups[1].Value;

            Assert.Equal("/EncryptionTool", tool.Path);
            Assert.Equal("/", new Client().Get(link).Path);
            // Putting x in front of the d value damages the payload, which must end on /Login with
            // NoLoginSessionFailed.
            var damaged = new Client().Get(link.Replace("?d=", "?d=x"));
            Assert.Equal("/Login", damaged.Path);
            Assert.Contains(Msg.NoLoginSessionFailed, damaged.Body);
        }

        [Fact]
        public void AppButtonsShowThePresetSignInForm()
        {
            // /Login/App shows the preset form both with and without a trailing id.
            Assert.Contains("value=\"Preset\"", new Client().Get("/Login/App").Body);
            var client = new Client();
            Assert.Contains("value=\"Preset\"", client.Get("/Login/App/1").Body);
            Assert.Equal("/", client.Post("/Login", "Username", "alice", "Password", "alice-pass", "AuthType", "Preset").Path);
        }

        [Fact]
        public void SignOut()
        {
            var client = Client.SignIn();

            Assert.StartsWith("/Login", client.Get("/Login/Logout").Path);
            // /Home sending back to /Login after logout shows the session itself was ended.
            Assert.StartsWith("/Login", client.Get("/Home").Path);
        }
    }
}
