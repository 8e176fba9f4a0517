/*
 * Stateless marker attribute whose usage is limited to methods and parameters.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class RazorSectionAttribute : Attribute {
        public RazorSectionAttribute() {
        }
    }
}
