/*
 * Tracks which byte ranges of a file of known size are fetched, as blocks sorted by start offset.
 * AllocateDownBlock places a new empty block in the largest remaining gap. A worker grows that
 * block through Extend, and BlockFinishCheck releases it and merges touching idle blocks. All
 * three lock the sorted list, so threads can share one instance. DownSize re-sums at most every
 * 500 ms, and IsFinish and Percent read that cached total.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace WebDownload.DownBlockModules
{
    public class DownBlockList
    {
        internal static DownBlockList Empty()
        {
            return new DownBlockList(0);
        }

        long fileSize;
        long downSize;

        internal SortedList<long, DownBlock> downBlockList { get; private set; }
        int lastTick = Environment.TickCount;
        public long DownSize
        {
            get
            {
                //This is speed buffer.
                //The Downsize cool with calculations more than one time 
                //in small section of time.
                //even it is not calculated from last call.
                if (Environment.TickCount - lastTick < 500)
                    return downSize;
                lastTick = Environment.TickCount;

                lock (downBlockList)
                {
                    long size = 0;

                    for (int i = 0; i < downBlockList.Count; ++i)
                        size += downBlockList.Values[i].Size;

                    downSize = size;
                }
                return downSize;
            }
        }

        public bool IsFinish
        {
            get
            {
                return fileSize == downSize;
            }
        }
        public int Percent
        {
            get
            {
                if (fileSize == 0)
                    return 0;
                // Multiplying before dividing keeps precision, and integer math truncates: 4500 of
                // 9000 bytes gives 50, and 8999 of 9000 gives 99.
                return (int)(100 * downSize / fileSize);
            }
        }

        internal DownBlockList(long fileSize)
        {
            downBlockList = new SortedList<long, DownBlock>();
            this.fileSize = fileSize;
        }

        internal DownBlock AllocateDownBlock()
        {
            if (fileSize < 1)
                return null;

            DownBlock DBobj = null;
            lock (downBlockList)
            {

                // Stays 0 when the list is empty or no gap reaches 1024 bytes, and the Contains
                // check then returns null if a block already starts there.
                long start = 0;
                if (downBlockList.Count > 0)
                {
                    //find middle (on empty block)
                    long max = 0;
                    long maxv = -1;
                    for (int i = 0; i < downBlockList.Count; ++i)
                    {
                        DownBlock db = downBlockList.Values[i];
                        // The gap after block i runs to the next block's Start, or to fileSize for
                        // the last block, so space before the first block is never measured.
                        long size;
                        if (i == downBlockList.Count - 1)
                        {
                            size = fileSize - db.End;
                        }
                        else
                        {
                            size = downBlockList.Values[i + 1].Start - db.End;
                        }
                        if (size > max && size >= 1024)
                        {
                            max = size;
                            maxv = db.End;
                        }
                    }
                    if (maxv >= 0)
                    {
                        // With fileSize 9000 and one block [0,3000), the gap is 6000 bytes at
                        // 3000, so the new block starts at 5000.
                        start = (maxv + max / 3);
                    }
                }
                if (downBlockList.Keys.Contains(start))
                    start = -1;
                if (start >= 0)
                {
                    DBobj = new DownBlock(start);
                    DBobj.Using = true;
                    // Marked Using so BlockFinishCheck will not merge it while it is still being
                    // filled.
                    downBlockList.Add(start, DBobj);
                }
            }
            return DBobj;
        }

        /// <summary>
        /// Returns the bytes actually added, capped by fileSize and the next block's Start: for
        /// block [0,1000), a next block at 1500 and length 800, End becomes 1500 and 500 is
        /// returned.
        /// </summary>
        internal int Extend(DownBlock block, int length)
        {
            if (fileSize < 1)
                return 0;
            long addLen;
            lock (downBlockList)
            {
                long end = block.End + length;
                if (end > fileSize)
                    end = fileSize;
                addLen = end - block.End;


                int nextIndx = downBlockList.Values.IndexOf(block) + 1;
                if (nextIndx < downBlockList.Count)
                {
                    DownBlock nextBlock = downBlockList.Values[nextIndx];
                    if (end >= nextBlock.Start)
                    {
                        addLen = nextBlock.Start - block.End;
                        end = nextBlock.Start;
                    }
                }
                block.End = end;
            }
            return (int)addLen;
        }

        /// <summary>
        /// An empty block is dropped; otherwise idle neighbours whose End meets the next Start are
        /// joined.
        /// </summary>
        internal void BlockFinishCheck(DownBlock block)
        {
            block.Using = false;
            lock (downBlockList)
            {

                if (block.Size < 1)
                {
                    downBlockList.Remove(block.Start);
                    return;
                }

                bool finish;
                do
                {
                    finish = false;
                    // RemoveAt shifts later entries, so passes repeat until one joins nothing;
                    // blocks still Using keep their own entry.
                    for (int i = 0; i < downBlockList.Count - 1; ++i)
                    {
                        int j = i + 1;
                        if (downBlockList.Values[i].Using == false &&
                            downBlockList.Values[j].Using == false &&
                            downBlockList.Values[i].End == downBlockList.Values[j].Start)
                        {
                            finish = true;
                            downBlockList.Values[i].End = downBlockList.Values[j].End;

                            downBlockList.RemoveAt(j);
                        }
                    }

                } while (finish);
            }
        }
    }



}
