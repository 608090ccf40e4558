// Stand-in for the HASP HL hardware key, a device: one in-memory key per Hv, its identity values
// the stand-in's own constants, its counters starting at 0 (nothing is paid for).
using System;
using System.Collections.Generic;

namespace Tetra.Huts
{
    public enum Hv
    {
        HIDS_3_2,
        HIDS_3_6
    }

    public interface IHut
    {
        /// <summary>Key type.</summary>
        string Xht();

        /// <summary>Key id.</summary>
        int Xid();

        /// <summary>Key version.</summary>
        int Xv();

        /// <summary>Creation date.</summary>
        DateTime Xd();

        /// <summary>Contents.</summary>
        string Xc();

        /// <summary>Reads the counter at offset.</summary>
        int Xf(int offset);

        /// <summary>Writes the counter at offset.</summary>
        void Kf(int offset, int value);
    }

    public class HaspException : Exception
    {
        public HaspException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    public static class HutCreator
    {
        private static readonly Dictionary<Hv, IHut> _keys = new Dictionary<Hv, IHut>
        {
            { Hv.HIDS_3_2, new MemoryHut(0x3200001, 0x0302) },
            { Hv.HIDS_3_6, new MemoryHut(0x3600001, 0x0306) }
        };

        public static IHut GetHut(Hv version)
        {
            return _keys[version];
        }

        private sealed class MemoryHut : IHut
        {
            /// <summary>
            /// The error code for an offset outside the key's memory.
            /// </summary>
            private const int MemoryRangeError = 1;
            private readonly int[] _counters = new int[64];
            private readonly int _id;
            private readonly int _version;

            internal MemoryHut(int id, int version)
            {
                _id = id;
                _version = version;
            }

            public string Xht() { return "HASP HL (stand-in)"; }

            public int Xid() { return _id; }

            public int Xv() { return _version; }

            public DateTime Xd() { return new DateTime(2020, 1, 1); }

            public string Xc() { return "Selling feature counters"; }

            public int Xf(int offset)
            {
                CheckOffset(offset);
                return _counters[offset];
            }

            public void Kf(int offset, int value)
            {
                CheckOffset(offset);
                _counters[offset] = value;
            }

            private void CheckOffset(int offset)
            {
                if (offset < 0 || offset >= _counters.Length)
                {
                    throw new HaspException(MemoryRangeError, "Offset " + offset + " is outside the key's memory.");
                }
            }
        }
    }
}
