using System.IO;
using System.IO.Compression;

/// <summary>
/// A model package (.spm) is a zip of model.json and its side files.
/// </summary>
public class Packager
{
    /// <summary>
    /// Unzips the package into a folder beside it ("name.spm" into "name_unpack") and returns that
    /// folder. Uses no Unity API, since it runs on a worker thread.
    /// </summary>
    public static string unpack(string packageName)
    {
        string packagePath = Path.GetFullPath(packageName);
        string unpackPath = Path.Combine(Path.GetDirectoryName(packagePath),
            Path.GetFileNameWithoutExtension(packagePath) + "_unpack");
        Directory.CreateDirectory(unpackPath);
        ZipFile.ExtractToDirectory(packagePath, unpackPath, true);
        return unpackPath;
    }
}
