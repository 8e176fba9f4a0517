/*
 * Empty marker attribute the compiler allows on methods only.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute {
        public SourceTemplateAttribute() {
        }
    }
}
