// Stand-in for SelveRel.Lrp's LocalClient (assembly Lrp.Core). The real one loads the native
// bridge DLL named by its path; here the native side is whatever registered itself for that
// path in this process (the terminal stand-in does), and every call is handed to it.
using System;
using System.Collections.Generic;

namespace SelveRel.Lrp
{
    /// <summary>
    /// A native function: reads its arguments from the buffer, appends its results and returns
    /// the status the caller checks.
    /// </summary>
    public delegate int NativeFunction(ushort category, ushort function, MemoryBuffer args);

    public sealed class LocalClient : IClient, IDisposable
    {
        private static readonly Dictionary<string, NativeFunction> NativeSides = new Dictionary<string, NativeFunction>();

        private readonly List<int> _functionCounts = new List<int>();
        private NativeFunction _native;

        /// <summary>
        /// Makes a native side reachable under a DLL path; clients created for that path call it.
        /// </summary>
        public static void Register(string dllPath, NativeFunction native)
        {
            lock (NativeSides)
            {
                NativeSides[dllPath] = native;
            }
        }

        public static void Unregister(string dllPath)
        {
            lock (NativeSides)
            {
                NativeSides.Remove(dllPath);
            }
        }

        /// <summary>
        /// The signature lists sections ("$Name;") of functions ("Name@token;"). Every section but
        /// $Exceptions is a call category, numbered in order, and its functions are numbered in
        /// order too.
        /// </summary>
        public LocalClient(string dllPath, string signature)
        {
            lock (NativeSides)
            {
                if (dllPath == null || !NativeSides.TryGetValue(dllPath, out _native))
                    throw new DllNotFoundException("No native side is registered for " + dllPath);
            }

            bool inCategory = false;
            foreach (string entry in signature.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (entry.StartsWith("$"))
                {
                    inCategory = entry != "$Exceptions";
                    if (inCategory)
                        _functionCounts.Add(0);
                }
                else if (inCategory)
                {
                    _functionCounts[_functionCounts.Count - 1]++;
                }
            }
        }

        public bool IsSupported(ushort category)
        {
            return category < _functionCounts.Count;
        }

        public bool IsSupported(ushort category, ushort function)
        {
            return IsSupported(category) && function < _functionCounts[category];
        }

        public MemoryBuffer Create()
        {
            Native();
            return new MemoryBuffer();
        }

        public int Invoke(ushort category, ushort function, MemoryBuffer args)
        {
            return Native()(category, function, args);
        }

        public void Dispose()
        {
            _native = null;
        }

        private NativeFunction Native()
        {
            NativeFunction native = _native;
            if (native == null)
                throw new ObjectDisposedException("LocalClient");
            return native;
        }
    }
}
