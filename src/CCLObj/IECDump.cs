using System.IO;

namespace RENRALIO.CCLObj
{
    /// <summary>
    /// An object that can write a readable description of itself, for diagnostics.
    /// </summary>
    public interface IECDump
    {
        /// <summary>
        /// Writes a description of the object to the writer, each line starting with the indent.
        /// </summary>
        /// <param name="writer">The writer that receives the description.</param>
        /// <param name="indent">The text written at the start of each line.</param>
        void Dump(TextWriter writer, string indent);
    }
}
