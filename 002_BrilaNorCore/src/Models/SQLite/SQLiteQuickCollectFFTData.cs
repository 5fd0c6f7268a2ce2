/*
 * Holds FFT data as text against an Id; no column is a key.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.FFTData)]
    public class SQLiteQuickCollectFFTData
    {
        public string Id { get; set; }
        public string Data { get; set; }
    }
}
