/*
 * Method-only marker attribute; it stores nothing and adds no behavior.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute {
        public PureAttribute() {
        }
    }
}
