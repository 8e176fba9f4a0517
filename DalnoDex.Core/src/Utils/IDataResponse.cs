/*
 * Declares a distribution response's payload fields: Data and DataHash strings, Encrypted and
 * Nohash integer flags, and Images, Sounds and Compression strings.
 */
using System.Windows;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// 配信処理で、暗号化などを行う際の認識用に識別子を設ける
    /// </summary>
    public interface IDataResponse
    {
        string Data { get; set; }
        
        string DataHash { get; set; }

        int Encrypted { get; set; }

        int Nohash { get; set; }

        string Images { get; set; }

        string Sounds { get; set; }

        string Compression { get; set; }
    }
}
