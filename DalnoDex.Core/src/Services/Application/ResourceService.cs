/*
 * Looks up strings by name, using reflection on a type registered through LoadResouces. They are
 * also exposed as dynamic members, so Resources.Title reads the property named Title.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace DalnoDex.Core.Services.Application
{
    // it is Alternative type of StaticResouce from Extensions.
    public class DynamicResources : DynamicObject
    {
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Always reports success: for an unknown name, GetValue returns the name itself.
            result = ResourceService.Current.GetString(binder.Name);
            return true;
        }
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Returning false makes any assignment through the dynamic object fail at run time.
            return false;
        }
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return ResourceService.Current.GetPropertyNames();
        }
    }

    public class ResourceService
    {
        private readonly System.Type _type;

        public dynamic Resources { get; set; } = new DynamicResources();

        public ResourceService(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// Null until LoadResouces runs; DynamicResources reads it on every member access.
        /// </summary>
        public static ResourceService Current { get; private set; }

        public object GetValue(string key)
        {
            var property = _type.GetProperty(key);
            if (property == default(System.Reflection.PropertyInfo)) return key;

            // Passing _type as the target works for static properties, where the target argument
            // is ignored.
            return property.GetValue(_type, null);
        }
        public string GetString(string key)
        {
            return (string)this.GetValue(key);
        }

        public IEnumerable<string> GetPropertyNames()
        {
            return _type.GetProperties().Select(x => x.Name);
        }

        public static void LoadResouces(System.Type type)
        {
            Current = new ResourceService(type);
        }
    }
}
