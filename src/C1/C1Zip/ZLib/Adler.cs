/*
 * Keeps a running Adler-32 checksum over byte ranges for the IChecksum interface. Calculate resets
 * the stored sum to 1 when the passed value is 1 or the buffer is null, folds any given range into
 * that stored sum, and returns it. Other passed values are not read, so the sum carries over
 * between calls on one instance.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace C1.C1Zip.ZLib   
{
    #region Adler (internal)

    /// <exclude />
    internal class Adler : IChecksum
    {
        public long Calculate(long adler,
                              byte[] buf,
                              int index,
                              int len)
        {
            // A null buffer just resets and returns 1, the starting value.
            if (adler == 1 || buf == null)
            {
                Reset();
            }

            if (buf != null)
            {
                Update(buf, index, len);
            }


            return Checksum;
        }

        long IChecksum.Update(long adler, byte[] buf, int index, int len)
        {
            return Calculate(adler, buf, index, len);
        }

        const int BASE = 65521;      // largest prime smaller than 65536
        const int NMAX = 5552;      // NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1

        private long _adler = 1;

        private void Reset()
        {
            _adler = 1;
        }


        //
        // Return the adler32 of the bytes thus far.
        //
        private long Checksum
        {
            get { return _adler; }
        }

        //
        // Update a running crc with the bytes buf[0..len-1] and return the updated crc.
        //
        private void Update(byte[] buf, int index, int len)
        {
            // An empty range (len 0) is allowed and leaves the sum unchanged.
            if (buf == null || index < 0 || len < 0 || index + len > buf.Length)
                throw new System.ArgumentException(C1Localizer.GetString("Bad parameters in call to Adler.update."));

            // The sum keeps s1 in its low 16 bits and s2 in its high 16 bits.
            long s1 = _adler & 0xffff;
            long s2 = (_adler >> 16) & 0xffff;

            while (len > 0)
            {
                // Each block is at most NMAX bytes, so the modulo is applied once per block, while
                // the sums stay within the bound stated for NMAX.
                int k = len < NMAX ? len : NMAX;
                len -= k;
                while (k >= 16)
                {
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    s2 += (s1 += (buf[index++] & 0xff));
                    k -= 16;
                }
                while (k != 0)
                {
                    // s1 adds each byte and s2 adds each new s1. For the single byte 97 from a
                    // start of 1, s1 = 98 and s2 = 98, giving 0x00620062.
                    s2 += (s1 += (buf[index++] & 0xff));
                    k--;
                }
                s1 %= BASE;
                s2 %= BASE;
            }
            _adler = (s2 << 16) | s1;
        }
    } // Adler
    #endregion
}
