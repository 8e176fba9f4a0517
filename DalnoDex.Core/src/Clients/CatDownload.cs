/*
 * Wraps one server endpoint, /client/cat_download, and picks the operation through the "type"
 * parameter. The "path" operation is a POST that returns a list of path strings. The "menu" and
 * "file" operations stream the downloaded content into a stream the caller supplies. The Data*
 * helpers build a file path by appending a suffix and then reuse DownloadAsync.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Clients
{
  public class PathResponse : System.Collections.Generic.List<string>
  {
  }

  public class CatDownload : ApiBase
  {
    public CatDownload(RemoteCbtClient client) : base(client)
    {
    }

    public Task<PathResponse> PathAsync(object parameters)
    {
      var p = HttpClientHelper.FromObject(parameters);
      // This is assigned after the caller's parameters are copied, so any "type" value they carry
      // is replaced.
      p["type"] = "path";
      return Client.PostAsync<PathResponse>("/client/cat_download", p);
    }

    public Task<string> MenuAsync(Stream stream)
    {
      var p = new Dictionary<string, string>();
      p["type"] = "menu";
      return Client.GetFileAsync("/client/cat_download", p, stream);
    }

    public Task<string> DownloadAsync(Stream stream, object parameters)
    {
      var p = HttpClientHelper.FromObject(parameters);
      p["type"] = "file";
      return Client.GetFileAsync("/client/cat_download", p, stream);
    }

    public async Task<string> DataIndexAsync(Stream stream, string path)
    {
      // For example, path "a/b" requests "a/b/data-index"; nothing checks the separator, so a
      // trailing slash in path becomes a double slash.
      return await DownloadAsync(stream, new {path = path + "/data-index"});
    }

    public async Task<string> DataSettingAsync(Stream stream, string path)
    {
      return await DownloadAsync(stream, new {path = path + "/data-setting"});
    }

    public async Task<string> DataPartedAsync(Stream stream, string path, string groupStatementId)
    {
      return await DownloadAsync(stream, new {path = path + "/" + groupStatementId});
    }
  }
}
