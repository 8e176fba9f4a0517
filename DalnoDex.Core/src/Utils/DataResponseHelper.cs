/*
 * Parses response JSON into T, and first unwraps an encrypted DataResponse envelope when T is not
 * the envelope type.
 */
using System.Text;
using DalnoDex.Core.Utils.Json;

namespace DalnoDex.Core.Utils
{
  public static class DataResponseHelper
  {
    public static T Deserialize<T>(byte[] bytes, string commonKey)
    {
      return Deserialize<T>(Encoding.UTF8.GetString(bytes), commonKey);
    }

    public static T Deserialize<T>(string json, string commonKey)
    {
      // The check compares the simple type name, so any type named DataResponse skips decryption
      // and is parsed directly.
      if (typeof(T).Name == "DataResponse")
      {
        return CoreJsonConverter.DeserializeObject<T>(json);
      }

      var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(json);
      dataResponse.DecryptAndValidate(commonKey);

      return CoreJsonConverter.DeserializeObject<T>(dataResponse.Data);
    }
  }
}
