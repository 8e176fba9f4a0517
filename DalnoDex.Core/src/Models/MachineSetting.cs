/*
 * Plain data holder wrapping a single machine key string, with no behavior.
 */
namespace DalnoDex.Core.Models {
    public class MachineSetting {
        public string MachineKey { get; set; }
    }
}
