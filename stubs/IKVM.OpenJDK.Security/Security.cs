/*
 * Replacement for the Java classes (through IKVM, which is not served) that DeAES uses to turn a
 * key text into an AES key: SecureRandom "SHA1PRNG" seeded with setSeed before any use, and
 * KeyGenerator "AES" whose init(128, random) key is the random's next 16 bytes. The generator is
 * the one the JDK's SHA1PRNG defines: state = SHA-1(seed); each block is SHA-1(state), after which
 * state = state + block + 1 (mod 2^160, little end first).
 */
using System;
using System.Security.Cryptography;

namespace java.security
{
    public class SecureRandom
    {
        private byte[] state;
        private byte[] remainder = new byte[0];

        private SecureRandom()
        {
        }

        public static SecureRandom getInstance(string algorithm)
        {
            if (algorithm != "SHA1PRNG")
            {
                throw new ArgumentException("no such algorithm: " + algorithm);
            }
            return new SecureRandom();
        }

        public void setSeed(byte[] seed)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                if (state != null)
                {
                    sha1.TransformBlock(state, 0, state.Length, null, 0);
                }
                sha1.TransformFinalBlock(seed, 0, seed.Length);
                state = sha1.Hash;
            }
            remainder = new byte[0];
        }

        public void nextBytes(byte[] bytes)
        {
            if (state == null)
            {
                setSeed(Guid.NewGuid().ToByteArray());
            }
            int index = 0;
            while (index < bytes.Length)
            {
                if (remainder.Length == 0)
                {
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        remainder = sha1.ComputeHash(state);
                    }
                    UpdateState(remainder);
                }
                int count = Math.Min(remainder.Length, bytes.Length - index);
                Array.Copy(remainder, 0, bytes, index, count);
                index += count;
                byte[] rest = new byte[remainder.Length - count];
                Array.Copy(remainder, count, rest, 0, rest.Length);
                remainder = rest;
            }
        }

        private void UpdateState(byte[] output)
        {
            int carry = 1;
            bool changed = false;
            for (int i = 0; i < state.Length; i++)
            {
                int sum = (sbyte)state[i] + (sbyte)output[i] + carry;
                byte value = (byte)sum;
                changed |= state[i] != value;
                state[i] = value;
                carry = sum >> 8;
            }
            if (!changed)
            {
                state[0]++;
            }
        }
    }
}

namespace javax.crypto
{
    using java.security;

    public interface SecretKey
    {
        byte[] getEncoded();
    }

    public class KeyGenerator
    {
        private int keySize = 128;
        private SecureRandom random;

        private KeyGenerator()
        {
        }

        public static KeyGenerator getInstance(string algorithm)
        {
            if (algorithm != "AES")
            {
                throw new ArgumentException("no such algorithm: " + algorithm);
            }
            return new KeyGenerator();
        }

        public void init(int keySize, SecureRandom random)
        {
            this.keySize = keySize;
            this.random = random;
        }

        public SecretKey generateKey()
        {
            byte[] key = new byte[keySize / 8];
            random.nextBytes(key);
            return new AesKey(key);
        }

        private class AesKey : SecretKey
        {
            private readonly byte[] encoded;

            internal AesKey(byte[] encoded)
            {
                this.encoded = encoded;
            }

            public byte[] getEncoded()
            {
                return (byte[])encoded.Clone();
            }
        }
    }
}
