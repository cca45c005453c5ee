/*
 * At start, sends all log4net output to ~/Logs/app.log in a date, level, logger and message
 * pattern. It then registers attribute routes ahead of the conventional {controller}/{action}/{id}
 * route, which defaults to Home/Index.
 */
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace DaltaRix
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            var appender = new FileAppender
            {
                File = Server.MapPath("~/Logs/app.log"),
                Layout = new PatternLayout("%date %-5level %logger - %message%newline")
            };
            // ActivateOptions has to run after File and Layout are set, because it opens the file
            // from them; Configure then attaches this appender to the root logger.
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);

            // Routes match in the order they are added, so attribute routes win over the default
            // pattern.
            RouteTable.Routes.MapMvcAttributeRoutes();
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
