using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace PeakSentinel.Speedrun
{
    // The first six bytes of a file's SHA-256 as hex — a short print for the run report: short enough to read, precise
    // enough to recognize the same build again.
    public sealed class FileHash
    {
        const string HashFormat = "x2";
        const int ShortBytes = 6;

        // Empty when the path is empty or the file is missing.
        public string Short(string path)
        {
            // A missing file gives an empty print instead of an exception.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { return string.Empty; }
            using (SHA256 sha256 = SHA256.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                // Six bytes, each written as two lowercase hex digits, give a 12-character print.
                return string.Concat(sha256.ComputeHash(stream).Take(ShortBytes).Select(part => part.ToString(HashFormat)));
            }
        }
    }
}
