// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): values kept XOR'd with a key, read back through their conversions.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        static int s_cryptoKey = 444444;
        int m_key, m_hidden;

        ObscuredInt(int value) { m_key = s_cryptoKey; m_hidden = value ^ m_key; }

        public static void SetNewCryptoKey(int newKey) { s_cryptoKey = newKey; }
        public int GetDecrypted() { return m_hidden ^ m_key; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.GetDecrypted(); }
        public static ObscuredInt operator ++(ObscuredInt v) { return v.GetDecrypted() + 1; }
        public static ObscuredInt operator --(ObscuredInt v) { return v.GetDecrypted() - 1; }
        public bool Equals(ObscuredInt other) { return GetDecrypted() == other.GetDecrypted(); }
        public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted().ToString(); }
    }

    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        static byte s_cryptoKey = 215;
        byte m_key, m_hidden;

        ObscuredBool(bool value) { m_key = s_cryptoKey; m_hidden = (byte)((value ? 1 : 0) ^ m_key); }

        public bool GetDecrypted() { return (m_hidden ^ m_key) != 0; }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.GetDecrypted(); }
        public bool Equals(ObscuredBool other) { return GetDecrypted() == other.GetDecrypted(); }
        public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
        public override int GetHashCode() { return GetDecrypted().GetHashCode(); }
        public override string ToString() { return GetDecrypted().ToString(); }
    }

    /// <summary>
    /// This stub's ObscuredFloat holds no value and has no conversions, only the key setter, unlike
    /// Anti-Cheat Toolkit, where ObscuredFloat stores a float and converts to and from it.
    /// </summary>
    public struct ObscuredFloat
    {
        static int s_cryptoKey = 230887;
        public static void SetNewCryptoKey(int newKey) { s_cryptoKey = newKey; }
    }
}
