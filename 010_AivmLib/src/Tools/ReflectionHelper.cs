using System;
using Serilog;

namespace AivmLib.Tools
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// A new instance of the type of that full name (looked up in T's assembly, then as Type.GetType does),
        /// through its parameterless constructor; null when there is none or it is not a T.
        /// </summary>
        public static T CreateInstance<T>(string typeName) where T : class
        {
            try
            {
                Type type = typeof(T).Assembly.GetType(typeName) ?? Type.GetType(typeName);
                return type == null ? null : Activator.CreateInstance(type) as T;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"CreateInstance {typeName}");
                return null;
            }
        }
    }
}
