/*
 * Assembly-level attribute holding one format string; AllowMultiple lets an assembly declare
 * several formats at once.
 */
using System;
namespace DalnoDex.Core.Annotations {
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute {
        public AspMvcMasterLocationFormatAttribute(string format) {
            Format = format;
        }

        public string Format { get; private set; }
    }
}
