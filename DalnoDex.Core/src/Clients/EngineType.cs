/*
 * Names engine kinds with explicit integer codes; codes 2 to 4 have no member, so BralaRel is 5.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Models.Login;

namespace DalnoDex.Core.Clients
{
    public enum EngineType
    {
        Unknown = 0,
        Regular = 1,
        BralaRel = 5,
    }
}
