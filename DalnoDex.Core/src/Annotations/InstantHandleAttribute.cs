/*
 * Parameter-only marker attribute that holds no data and has no behavior.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute {
        public InstantHandleAttribute() {
        }
    }
}
