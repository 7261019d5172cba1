using System.IO;

namespace Prirotia.Chess.Common
{
    /// <summary>
    /// Opens the book and tablebase files, so the program decides how a path is read.
    /// </summary>
    public interface IStreamCreator
    {
        Stream OpenStream(string path);
    }
}
