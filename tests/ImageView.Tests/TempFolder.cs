using System;
using System.IO;

namespace ImageView.Tests
{
    /// <summary>
    /// A folder of its own for each test, holding the files the stand-in stores read.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "imageview-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Write(string name, string content)
        {
            string file = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
