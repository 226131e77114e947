// Stand-in for the type ASP.NET generates from a Web Site's Global.asax. The pages compiled into
// this DLL name ASP.global_asax (their ApplicationInstance properties); site/Global.asax is a plain
// <%@ Application %> whose own generated class is the one the host runs.
namespace ASP
{
    public class global_asax : System.Web.HttpApplication
    {
    }
}
