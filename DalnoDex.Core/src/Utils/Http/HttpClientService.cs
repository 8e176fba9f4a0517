/*
 * Holds three process-wide HttpClient instances, each with its own TraceHandler. Instance and
 * DownloadInstance log request bodies, while NoTraceInstance logs only the method and URI.
 */
using System.Net.Http;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Utils.Http
{
    /// <summary>
    /// HttpClientを再利用するクラスです。
    /// このクラスは以下の課題を解決します。
    /// 
    /// GCが正常に動作しない場合などにソケットを使い切ってしまい
    /// 案内ページの取得に失敗しブートできなくなる
    ///
    /// 現在は、HttpClientを再利用することで問題を軽減している。
    /// </summary>
    public class HttpClientService
    {
        public static readonly HttpClient Instance = new HttpClient(new TraceHandler(true));
        public static readonly HttpClient NoTraceInstance = new HttpClient(new TraceHandler(false));
        public static readonly HttpClient DownloadInstance = new HttpClient(new TraceHandler(true));
    }
}
