/*
 * Data-free marker attribute that the compiler allows only on properties and parameters.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute {
        public AspMvcActionSelectorAttribute() { }
    }
}
