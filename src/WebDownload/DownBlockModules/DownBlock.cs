/*
 * Holds one downloaded byte range, Start inclusive to End exclusive, plus a flag marking whether a
 * worker still writes into it.
 */
namespace WebDownload.DownBlockModules
{
    public class DownBlock
    {
        internal long End { get; set; }
        internal long Start { get; set; }
        /// <summary>
        /// Setting Size moves End and keeps Start.
        /// </summary>
        internal long Size { get { return End - Start; } set { End = Start + value; } }
        internal bool Using { get; set; }

        internal DownBlock(long startPtr)
        {
            Start = startPtr;
            Size = 0;
        }

        public override string ToString()
        {
            return "DownBlock :[" + Start + " - " + End + "] " + Size + " B";
        }
    }

}
