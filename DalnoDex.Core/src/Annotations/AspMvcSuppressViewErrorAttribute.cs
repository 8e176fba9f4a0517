/*
 * Stateless marker attribute that may be placed on classes or methods only.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSuppressViewErrorAttribute : Attribute {
        public AspMvcSuppressViewErrorAttribute() {
        }
    }
}
