using System;

namespace BradaRio.Shared.Api.Models
{
    /// <summary>
    /// A data file sent as text. Its timestamp keeps the PC offset.
    /// </summary>
    public class DataFileDto
    {
        /// <summary>Filename, Behavior, Breed, Old, etc.</summary>
        public DataFileType Type { get; set; }

        /// <summary>
        /// Template, Calving, Moo System, manual adjust, etc.
        /// </summary>
        public string Source { get; set; }

        /// <summary>Version Number. 248_248, 300_100, etc.</summary>
        public string Version { get; set; }

        /// <summary>Account Number of Owner</summary>
        public string AccountNr { get; set; }

        /// <summary>
        /// The file content as text. DataFileLegacyDto carries raw bytes instead.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Unlike the other request types, this keeps the time-zone offset.
        /// </summary>
        public DateTimeOffset CurrentPcTime { get; set; }
    }

    /// <summary>
    /// The older form of DataFileDto. The content is a byte array and there is no PC time.
    /// </summary>
    public class DataFileLegacyDto
    {
        public DataFileType Type { get; set; }

        public string Source { get; set; }

        public string Version { get; set; }

        public string AccountNr { get; set; }

        public byte[] Data { get; set; }
    }
}
