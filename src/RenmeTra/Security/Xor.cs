/*
 * Hides primitive values by XOR-ing their bits with a 64-bit seed. Masking twice with the same
 * seed gives back the original value, so one method both masks and unmasks. CommonSeed is drawn
 * once when the class is first used.
 */
using System;

namespace RenmeTra.Security
{
    public class Xor
    {
        public static long CommonSeed = CreateRandomSeed();

        public static long CreateRandomSeed()
        {
            Random random = new Random();
            // The first Next fills the high 32 bits and the second the low 32; the uint cast makes
            // the low half zero-extend before the OR.
            return (((long) random.Next()) << 32) | (uint) random.Next();
        }

        public static long CreateRandomSeed(int seed)
        {
            Random random = new Random(seed);
            return (((long) random.Next()) << 32) | (uint) random.Next();
        }

        public static bool Mask(bool v, long seed)
        {
            // A bool holds one bit, so only the seed's lowest bit takes part: an odd seed flips the
            // value, an even one keeps it.
            var i = (v ? 0x1 : 0x0) ^ (seed & 0x1);
            return i != 0;
        }

        public static unsafe float Mask(float v, long seed)
        {
            // The float's 32 bits are reinterpreted as an int, XOR-ed with the seed's low 32 bits
            // and read back as a float; no numeric conversion happens.
            var i = (*(int*) &v ^ (int) seed);
            return *(float*) &i;
        }

        public static unsafe double Mask(double v, long seed)
        {
            var i = (*(long*) &v ^ seed);
            return *(double*) &i;
        }

        public static int Mask(int v, long seed)
        {
            return v ^ (int) seed;
        }
        
        public static uint Mask(uint v, long seed)
        {
            return v ^ (uint) seed;
        }
        
        public static long Mask(long v, long seed)
        {
            return v ^ seed;
        }
        
        public static ulong Mask(ulong v, long seed)
        {
            return v ^ (ulong) seed;
        }
    }
}
