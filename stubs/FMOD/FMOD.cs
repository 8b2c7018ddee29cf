// Stand-in for the FMOD core API (namespace FMOD): result codes, GUIDs and 3D attributes.
using System;

namespace FMOD
{
    /// <summary>
    /// There are only four codes here, numbered 0 to 3 in order. FMOD's RESULT has many more codes
    /// and numbers these errors differently, so cast values do not match.
    /// </summary>
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_EVENT_NOTFOUND,
        ERR_INVALID_PARAM,
    }

    [Serializable]
    public struct GUID : IEquatable<GUID>
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public GUID(Guid guid)
        {
            byte[] b = guid.ToByteArray();
            Data1 = BitConverter.ToInt32(b, 0);
            Data2 = BitConverter.ToInt32(b, 4);
            Data3 = BitConverter.ToInt32(b, 8);
            Data4 = BitConverter.ToInt32(b, 12);
        }

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;
        public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;
        public override bool Equals(object obj) => obj is GUID g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);
        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}
