/*
 * Caches string values as files under the app's temporary cache folder, with one subfolder per
 * namespace and one file per key. Each file is named by the Md5.Encode text of its key. A file
 * holds the expiry as a Unix timestamp on its first line, then the value in UTF-8 without a
 * byte-order mark. Reads delete files that are expired or malformed.
 */
using System;
using System.IO;
using System.Text;
using Ralbevel;
using UnityEngine;

public class LocalDiskCache : AbstractCache
{
    private static readonly string commonBasePath = Application.temporaryCachePath + Path.DirectorySeparatorChar + "LocalCache";

    private string cacheNamespace;
    private string basePath;

    public LocalDiskCache(string cacheNamespace)
    {
        this.cacheNamespace = cacheNamespace;
        basePath = commonBasePath + Path.DirectorySeparatorChar + cacheNamespace;
        Directory.CreateDirectory(basePath);
    }

    /// <summary>
    /// Removes the files of every namespace at once.
    /// </summary>
    public static void ClearAll()
    {
        if (Directory.Exists(commonBasePath)) {
            Directory.Delete(commonBasePath, true);
        }
    }

    public override void Set(string key, string value, int lifetimeSeconds)
    {
        // Recreated on every write, because ClearAll may have removed the folder since
        // construction.
        Directory.CreateDirectory(basePath);
        var processedKey = ProcessKey(key);
        var path = basePath + Path.DirectorySeparatorChar + processedKey;
        // File.Create truncates an existing file, so setting a key replaces both its value and its
        // expiry.
        using (var f = File.Create(path)) {
            var headerLine = ((long)TimeUtils.GetCurrentUnixTimestampSeconds() + lifetimeSeconds) + "\n";
            WriteString(f, headerLine);
            WriteString(f, value);
        }
    }

    public override string GetOrNull(string key)
    {
        var processedKey = ProcessKey(key);
        var path = basePath + Path.DirectorySeparatorChar + processedKey;

        if (!File.Exists(path)) {
            return null;
        }

        string text = File.ReadAllText(path, Encoding.UTF8);
        // Only the first newline separates header from value, so values may contain newlines.
        int separatorIndex = text.IndexOf('\n');

        if (separatorIndex == -1) {
            Delete(key);
            return null;
        }

        string expiryString = text.Substring(0, separatorIndex);
        long expiryTimestamp;
        if (!Int64.TryParse(expiryString, out expiryTimestamp)) {
            Delete(key);
            return null;
        }

        // Example: a value written at 1000 with lifetime 60 gets expiry 1060, so a read after 1060
        // deletes the file and returns null.
        if (expiryTimestamp < TimeUtils.GetCurrentUnixTimestampSeconds()) {
            Delete(key);
            return null;
        }

        return text.Substring(separatorIndex + 1);
    }

    public override bool Has(string key)
    {
        return GetOrNull(key) != null;
    }

    public override void Delete(string key)
    {
        var processedKey = ProcessKey(key);
        var path = basePath + Path.DirectorySeparatorChar + processedKey;
        if (File.Exists(path)) {
            File.Delete(path);
        }
    }

    // shouldn't be excessively long as some file systems have a max-path-length
    private string ProcessKey(string key)
    {
        return Md5.Encode(key);
    }

    private static void WriteString(FileStream stream, string str)
    {
        var data = new UTF8Encoding(false).GetBytes(str);
        stream.Write(data, 0, data.Length);
    }

    public override string ToString()
    {
        return "LocalDiskCache(" + cacheNamespace + ")";
    }
}
