/*
 * Empty marker attribute for parameters; it holds no state and adds no behavior.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute {
        public AspMvcEditorTemplateAttribute() {
        }
    }
}
