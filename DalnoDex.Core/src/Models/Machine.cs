/*
 * Plain data holder for MAC and IP address strings plus two key strings.
 */
namespace DalnoDex.Core.Models {
    public class Machine {
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string CommonKey { get; set; }
        public string MachineKey { get; set; }
    }
}
