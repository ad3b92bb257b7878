/*
 * Supplies assemblies the runtime cannot find by loading them from byte arrays held in non-public
 * static properties of Dlls. The static constructor registers the AssemblyResolve handler.
 * Initialize has an empty body, so calling it only makes that constructor run before any lookup is
 * needed. Each lookup matches the requested simple name against property names, with underscores
 * read as dots.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SelveRel.OneClickTrading.NET.Core
{
    internal static class DllResolver
    {
        static DllResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }
        internal static void Initialize()
        {

        }

        static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // A full name such as "Foo.Bar, Culture=neutral" gives "Foo.Bar"; a name with no comma
            // returns null at once.
            int i = args.Name.IndexOf(',');
            if (i < 0)
                return null;

            string name = args.Name.Substring(0, i);
            var assembly = LoadAssembly(name);

            return assembly;
        }

        /// <summary>
        /// Any exception while finding or loading is swallowed and null is returned, which leaves
        /// the runtime to report the load failure.
        /// </summary>
        public static Assembly LoadAssembly(string assemblyName)
        {
            Assembly assembly = null;
            try
            {
                assembly = DoLoadAssembly(assemblyName);
            }
            catch (Exception)
            {
            }
            return assembly;
        }

        private static Assembly DoLoadAssembly(string assemblyName)
        {
            var data = DoLoadData(assemblyName);
            if (data == null)
                return null;

            var assembly = Assembly.Load(data);
            return assembly;
        }

        private static byte[] DoLoadData(string assemblyName)
        {
            var properties = typeof(Dlls).GetProperties(BindingFlags.Static | BindingFlags.NonPublic);
            foreach (var prop in properties)
            {
                if (typeof(byte[]) != prop.PropertyType)
                    continue;

                string propName = prop.Name;
                // A property named Foo_Bar matches "Foo.Bar"; the first matching byte[] property
                // wins.
                propName = propName.Replace('_', '.');
                if (propName != assemblyName)
                    continue;

                var res = (byte[])prop.GetValue(null, null);
                return res;
            }

            return null;
        }


    }
}
