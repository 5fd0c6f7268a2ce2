/*
 * Row referencing a signature measurement's waveform and spectrum data, with full file paths
 * computed on read and not stored.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.SignatureMeasurement)]
    public class SQLiteSignatureMeasurement
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string TimeWaveFormData { get; set; }

        public string SpectrumData { get; set; }

        /// <summary>
        /// Only the file name of the stored value is used, so a stored directory is ignored.
        /// </summary>
        [Ignore]
        public string SpectrumPath
        {
            get
            {
                return GetPathToFile(Path.GetFileName(SpectrumData));
            }
        }

        [Ignore]
        public string TimeWaveFormPath
        {
            get
            {
                return GetPathToFile(Path.GetFileName(TimeWaveFormData));
            }
        }

        /// <summary>
        /// Null or empty gives null. Otherwise the Documents folder is tried first, and the user
        /// profile folder is returned when no file is there, without checking that it exists.
        /// Example: "/x/spec.csv" resolves to Documents/spec.csv if that file exists, else to the
        /// profile folder's spec.csv.
        /// </summary>
        private string GetPathToFile(string filename)
        {
            if(string.IsNullOrEmpty(filename))return null;
            string path;
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);
            if(!File.Exists(path))path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), filename);
            return path;
        }
    }
}
