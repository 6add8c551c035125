// Replacement for the anti-cheat obscured types the game keeps coins, level, experience and the
// bonus timer in: each value is held XOR-masked with a random per-instance key, so it never sits in
// memory as plain. Values convert implicitly to and from the plain type, so arithmetic and
// comparisons go through int, long or float. ObscuredPrefs stores strings in PlayerPrefs under a
// masked key, with the value XOR-masked by a fixed key and base64-encoded.
using System;
using System.Text;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private int key;
        private int hidden;

        public ObscuredInt(int value)
        {
            key = System.Random.Shared.Next();
            hidden = value ^ key;
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.hidden ^ value.key;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static ObscuredInt operator ++(ObscuredInt value)
        {
            return new ObscuredInt((value.hidden ^ value.key) + 1);
        }

        public override string ToString()
        {
            return ((int)this).ToString();
        }
    }

    public struct ObscuredLong
    {
        private long key;
        private long hidden;

        public ObscuredLong(long value)
        {
            key = System.Random.Shared.NextInt64();
            hidden = value ^ key;
        }

        public static implicit operator long(ObscuredLong value)
        {
            return value.hidden ^ value.key;
        }

        public static implicit operator ObscuredLong(long value)
        {
            return new ObscuredLong(value);
        }

        public static ObscuredLong operator ++(ObscuredLong value)
        {
            return new ObscuredLong((value.hidden ^ value.key) + 1);
        }

        public override string ToString()
        {
            return ((long)this).ToString();
        }
    }

    // The float's bits are masked; a default value (bits 0, key 0) reads as 0.
    public struct ObscuredFloat
    {
        private int key;
        private int hidden;

        public ObscuredFloat(float value)
        {
            key = System.Random.Shared.Next();
            hidden = BitConverter.SingleToInt32Bits(value) ^ key;
        }

        public static implicit operator float(ObscuredFloat value)
        {
            return BitConverter.Int32BitsToSingle(value.hidden ^ value.key);
        }

        public static implicit operator ObscuredFloat(float value)
        {
            return new ObscuredFloat(value);
        }

        public override string ToString()
        {
            return ((float)this).ToString();
        }
    }

    public static class ObscuredPrefs
    {
        private static readonly byte[] mask = Encoding.UTF8.GetBytes("RiverSlotObscuredPrefs");

        // Gives "" when nothing is stored under the key or the stored text cannot be read.
        public static string GetString(string key)
        {
            string stored = UnityEngine.PlayerPrefs.GetString(Encode(key), "");
            if (string.IsNullOrEmpty(stored))
            {
                return "";
            }
            try
            {
                return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(stored)));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        public static void SetString(string key, string value)
        {
            UnityEngine.PlayerPrefs.SetString(Encode(key), Encode(value ?? ""));
        }

        private static string Encode(string text)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
        }

        private static byte[] Xor(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= mask[i % mask.Length];
            }
            return bytes;
        }
    }
}
