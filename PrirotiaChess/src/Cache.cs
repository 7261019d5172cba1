/*
 * Keeps two fixed-size hash tables of search results, a main table and a Q table, each stored as
 * parallel key and data arrays grouped into buckets of four slots. A key's low bits, masked by
 * TransTableMask or TransTableQMask and multiplied by four, give the first slot of its bucket.
 * RecordEntry and RecordEntryQ pack fields into one ulong and reuse a slot already holding the
 * same key; otherwise they choose a slot to replace by its SearchId stamp and, for the main table,
 * its depth. GetEntry and GetEntryQ copy out the data of a matching slot. SetCacheMegs changes the
 * sizes and masks and then calls Clear to reallocate the arrays.
 */
using System;
using System.Collections.Generic;

namespace Prirotia.Chess
{
    public class PonderEntry
    {
        public int ply;
        public uint bestMove;
        public uint[] bestLine;
        public int bestLineLength;
    }
    public static class Cache
    {
        private static int cacheMegs = 128; // default TT size


        /// <summary>
        /// Each size is a power of two minus one, which is also the last valid index. Size &gt;&gt;
        /// 2 masks a bucket number: 4,194,303 &gt;&gt; 2 = 1,048,575, whose bucket starts at 4 ×
        /// 1,048,575 = 4,194,300 and ends at slot 4,194,303.
        /// </summary>
        public static ulong TransTableSize = 1024 * 1024 * 4 - 1;
        public static ulong TransTableMask = TransTableSize >> 2;
        public static ulong TransTableQSize = 1024 * 1024 * 4 - 1;
        public static ulong TransTableQMask = TransTableQSize >> 2;
        /// <summary>
        /// Maps megabytes to [main size, Q size], with each size equal to megs × 32,768 − 1, so the
        /// four ulong arrays together take megs MB; for example, 128 × 32,768 slots × 8 bytes × 4
        /// arrays = 128 MB.
        /// </summary>
        public static Dictionary<int, int[]> sizes = new Dictionary<int, int[]> {
            {1024, new int[2]{1024 * 1024 * 32 - 1 ,1024 * 1024 * 32 - 1}},
            {512,  new int[2]{1024 * 1024 * 16 - 1 ,1024 * 1024 * 16 - 1}},
            {256,  new int[2]{1024 * 1024 * 8 - 1  ,1024 * 1024 * 8 - 1}},
            {128,  new int[2]{1024 * 1024 * 4 - 1  ,1024 * 1024 * 4 - 1}},
            {64,   new int[2]{1024 * 1024 * 2 - 1  ,1024 * 1024 * 2 - 1}},
            {32,   new int[2]{1024 * 1024 * 1 - 1  ,1024 * 1024 * 1 - 1}},
            {16,   new int[2]{1024 * 512  - 1  ,1024 * 512  - 1}},
            {8,    new int[2]{1024 * 256  - 1  ,1024 * 256  - 1}}
        };

        /// <summary>
        /// A slot matches only when its full 64-bit key equals the looked-up key, and
        /// TransTableData at the same index holds that slot's packed data.
        /// </summary>
        public static ulong[] TransTableZob = new ulong[TransTableSize+1];
               
        public static ulong[] TransTableData = new ulong[TransTableSize+1];
        public static ulong[] TransTableQZob = new ulong[TransTableQSize+1];
        public static ulong[] TransTableQData = new ulong[TransTableQSize + 1];

        /// <summary>
        /// Stamped into every stored entry as 9 bits at bit 48. Slots whose stamp differs from the
        /// current value are the ones the Record methods look for first when choosing a slot to
        /// replace.
        /// </summary>
        public static int SearchId = 0;

        public static void Init()
        {
            Clear();

            // Totals the bytes of the four tables at 8 per ulong; at the default 4,194,304 slots
            // per table this is 4 × 8 × 4,194,304 = 134,217,728, which is 128 MB.
            int i = 8 * (int)(TransTableSize + 1);
            i += 8 * (int)(TransTableSize + 1);
            i += 8 * (int)(TransTableQSize + 1);
            i += 8 * (int)(TransTableQSize + 1);

        }

        public static int GetCacheMegs()
        {
            return cacheMegs;
        }

        public static void Clear()
        {
            // Resets the stamp and replaces all four arrays with zeroed ones, sized from the
            // current TransTableSize and TransTableQSize, so every stored entry is dropped.
            SearchId = 0;
            TransTableZob = new ulong[TransTableSize + 1];

            TransTableData = new ulong[TransTableSize + 1];
            TransTableQZob = new ulong[TransTableQSize + 1];

            TransTableQData = new ulong[TransTableQSize + 1];

        }

        /// <summary>
        /// Picks the table size for m megabytes. -1 means the smallest size, 8 MB. Any other m is
        /// rounded down to the largest size in sizes that is not above it; values below 8 or above
        /// 1024 give the error message and leave the tables unchanged.
        /// </summary>
        public static void SetCacheMegs(int m)
        {
            int chosenMegs = 0;

            if (m == -1)
            {
                m = 8;
            }
            // chosenMegs is only ever set to a key no larger than m, so once set it never changes
            // and the loop keeps the first such key it meets. With sizes enumerated in the order
            // listed, m = 300 gives 256 and m = -1 gives 8.
            foreach (KeyValuePair<int, int[]> entry in sizes)
            {
                if (entry.Key <= m)
                {
                    if (chosenMegs > m || chosenMegs == 0)
                    {
                        chosenMegs = entry.Key;
                    }

                }
            }
            // m = 2000 picks 1024 but fails the m <= 1024 test; m = 5 finds no key, so chosenMegs
            // stays 0.
            if (chosenMegs > 0 && m <= 1024)
            {
                var v = sizes[chosenMegs];

                TransTableSize = (ulong)v[0];
                TransTableQSize = (ulong)v[1];

                TransTableMask = TransTableSize >> 2 /*(4-way)*/;
                TransTableQMask = TransTableQSize >> 2/*(4-way)*/;
                cacheMegs = chosenMegs;

                // Must come after the new sizes are set, because the arrays are sized from
                // TransTableSize; a larger mask over the old arrays would index past their end.
                Clear();
                Console.WriteLine("Hash Size set to {0}mb", chosenMegs);
            }
            else { 
                     Console.WriteLine("Error: (Specified hash size was invalid.  Must be in the range of 8->1024)");
            }
        }

        /// <summary>
        /// tdata is left untouched when none of the four slots holds key, so the caller's initial
        /// value is what signals a miss.
        /// </summary>
        public static void GetEntry(UInt64 key, ref UInt64 tdata)
        {
            
            int bucket = (int)(4 * (key & TransTableMask));
            for (int i = 0; i < 4; i++)
            {
                if (TransTableZob[bucket + i] == key)
                {
                    tdata = TransTableData[bucket + i];
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the same four-slot bucket scan as GetEntry, applied to the Q arrays and
        /// TransTableQMask.
        /// </summary>
        public static void GetEntryQ(UInt64 key, ref UInt64 tdata)
        {
            int bucket = (int)(4 * (key & TransTableQMask));
            for (int i = 0; i < 4; i++)
            {
                if (TransTableQZob[bucket + i] == key)
                {
                    tdata = TransTableQData[bucket + i];
                    return;
                }
            }
        }

        public static void RecordEntryQ(UInt64 key, int score, Board board)
        {

            if (score > 32767)
            {
                score = 32767;
            }
            // A score below -32767 is clamped to -32767, so the stored value is never negative.
            if (score < -32767)
            {
                score = -32767;
            }
            // Offsets the clamped score into the range 0..65534 so it packs as an unsigned field;
            // for example, -100 becomes 32,667.
            score += 32767;
            int bucket = -1;

            int bucketStart = (int)(4 * (key & TransTableQMask));

            //find a match first.
            for (int i = 0; i < 4; i++)
            {
                if (TransTableQZob[bucketStart + i] == key)
                {
                    bucket = bucketStart + i;
                    break;
                }
            }
            // With no key match, the last of the four slots whose stamp differs from SearchId is
            // taken. When all four carry the current SearchId, bucket stays -1 and nothing is
            // written.
            if (bucket < 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    UInt64 data = TransTableQData[bucketStart + i];
                    int entrySearchId = (int)(data >> 48) & 0x1ff;
                    if (entrySearchId != SearchId)
                    {
                        bucket = bucketStart + i;
                    }
                }
            }

            if (bucket > -1)
            {
                // Packs only the offset score into bits 21–37 and the SearchId stamp into bits
                // 48–56, leaving the move, depth and type bits zero.
                UInt64 to_store = ((UInt64)(score & 131071) << 21)
                                | ((UInt64)(SearchId & 511) << 48);

                TransTableQZob[bucket] = key;
                TransTableQData[bucket] = to_store;
            }

        }

        public static void RecordEntry(UInt64 key, int score, byte depth, byte realDepth, TransTableType type, UInt32 move)
        {
            
            if (score > 32767)
            {
                score = 32767;
            }
            if (score < -32767)
            {
                score = -32767;
            }
            // Uses the same clamp and offset as RecordEntryQ, so 32,767 maps to 65,534 and -32,767
            // maps to 0.
            score += 32767;
            int bucket = -1;

            int bucketStart = (int)(4 * (key & TransTableMask));

            //find a match first.
            for (int i = 0; i < 4; i++)
            {
                if (TransTableZob[bucketStart+i] == key)
                {
                    bucket = bucketStart + i;
                    break;
                }
            }
            // When no slot has the same key, the shallowest slot from an older search is replaced.
            // If every slot is from the current search, the shallowest slot overall is replaced.
            if (bucket < 0)
            {
                int minDepth = 99999;
                for(int i = 0; i< 4; ++i)
                {
                    UInt64 data = TransTableData[bucketStart + i];
                    int entrySearchId = (int)(data >> 48) & 0x1ff;
                    // Depth is read back from bits 38–45. The strict comparison keeps the
                    // lowest-indexed slot among equal depths.
                    if ((entrySearchId != SearchId) && (minDepth > (int)((data >> 38) & 0xff)))
                    {
                        bucket = bucketStart + i;
                        minDepth = (int)((data >> 38) & 0xff);
                    }
                }
                // otherwise find shallowest entry
                if (bucket < 0)
                {
                    // At this point minDepth is still 99,999 and every stored depth is at most
                    // 255, so a slot is always found and each call writes.
                    for (int i = 0; i < 4; ++i)
                    {
                        UInt64 data = TransTableData[bucketStart + i];
                        if (minDepth > (int)((data >> 38) & 0xff))
                        {
                            minDepth = (int)((data >> 38) & 0xff);
                            bucket = bucketStart + i;

                        }
                    }
                }
            }

            if (bucket > -1)
            {
                // Layout is move in the low 21 bits, score in bits 21–37, depth in bits 38–45,
                // type in bits 46–47 and SearchId in bits 48–56.
                UInt64 to_store = (move & 0x1FFFFF)
                                | ((UInt64)(score & 131071) << 21)
                                | ((UInt64)(depth & 0xff) << 38)
                                | ((UInt64)((int)type & 3) << 46)
                                | ((UInt64)(SearchId & 511) << 48);

                TransTableZob[bucket] = key;
                TransTableData[bucket] = to_store;
            }
        }


    }
}
