/*
 * Registers the single route at start-up, so a path such as App/Get_Userinfo maps to a controller
 * and action, with id optional.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Belnenix
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { id = UrlParameter.Optional });
        }
    }
}
