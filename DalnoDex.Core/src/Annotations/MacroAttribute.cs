/*
 * Attribute for methods or parameters, repeatable via AllowMultiple, whose three settable
 * properties are filled by named arguments.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class MacroAttribute : Attribute {
        public string Expression { get; set; }
        public int Editable { get; set; }
        public string Target { get; set; }
    }
}
