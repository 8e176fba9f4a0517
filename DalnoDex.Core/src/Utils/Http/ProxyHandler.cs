/*
 * Makes HttpClient traffic go through the given WebProxy when this handler is used.
 */
namespace DalnoDex.Core.Utils.Http
{
  public class ProxyHandler : System.Net.Http.HttpClientHandler
  {
    public ProxyHandler(System.Net.WebProxy webProxy)
    {
      Proxy = webProxy;
    }
  }
}
