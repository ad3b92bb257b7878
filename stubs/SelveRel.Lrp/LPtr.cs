// Stand-in for SelveRel.Lrp's LPtr (assembly Lrp.Core): a pointer-sized handle that is passed
// to the native side and back without being dereferenced on the managed side.
using System;

namespace SelveRel.Lrp
{
    public struct LPtr
    {
        public static readonly LPtr Zero = new LPtr(IntPtr.Zero);

        public LPtr(int value)
            : this(new IntPtr(value))
        {
        }

        public LPtr(IntPtr value)
        {
            _value = value;
        }

        private readonly IntPtr _value;

        /// <summary>
        /// The raw handle, so the native side can tell its handles and messages apart.
        /// </summary>
        public IntPtr Value
        {
            get { return _value; }
        }
    }
}
