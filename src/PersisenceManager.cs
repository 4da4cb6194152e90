/*
 * Keeps one JSON file per key under a root directory, turning keys into relative paths and back
 * through a formatter and parser. Saving serializes a value and, when a password is set, encrypts
 * it with AES-CBC under a key derived from the password and a fresh random salt; saving null
 * deletes the file. Loading reverses these steps. Every public member swallows exceptions, so a
 * failure yields the default, an empty key list or no write at all.
 */
using Valnovan.Monitoring.Agent.Model;

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Valnovan.Monitoring.Agent;

public class PersisenceManager<TKey> {
    public delegate string Formatter(TKey key);
    public delegate bool Parser(string text, out TKey key);

    public required string Location { get; init; }
    public string? Password { get; init; } = GetDefaultPassword();
    static string GetDefaultPassword() => "<default-password>";

    /// <summary>
    /// The formatter's output is taken as a path relative to Location; TryGetKey reverses this when
    /// Keys lists the files.
    /// </summary>
    protected virtual string GetPath(TKey key) => Path.Combine(Location, formatter.Invoke(key));
    protected virtual bool TryGetKey(string path, out TKey key) => parser.Invoke(Path.GetRelativePath(Location, path), out key);

    readonly Parser parser;
    readonly Formatter formatter;

    static Aes CreateAlgorithm(ReadOnlySpan<byte> password, ReadOnlySpan<byte> salt) {
        var aes = Aes.Create();
        // The 32-byte output makes this an AES-256 key; reading must pass the same password and
        // salt to derive the same key.
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 10, HashAlgorithmName.SHA1, 32);
        return aes;
    }

    protected virtual string? TryRead(TKey key) {
        var path = GetPath(key);
        var encoding = Encoding.UTF8;
        try {
            if (!File.Exists(path)) { return null; }
            var content = File.ReadAllText(path, encoding);
            if (Password is null) { return content; }
            // Encrypted text begins with the base64 of an 8-byte salt (12 chars) and then of a
            // 16-byte IV (24 chars), so text shorter than 36 chars cannot hold both.
            if (content.Length < 36) { return null; }
            var pass = encoding.GetBytes(Password);
            var salt = Convert.FromBase64String(content[..12]);
            var vector = Convert.FromBase64String(content[12..36]);
            var data = Convert.FromBase64String(content[36..]);
            using var aes = CreateAlgorithm(pass, salt);
            var decrypted = aes.DecryptCbc(data, vector, PaddingMode.PKCS7);
            return encoding.GetString(decrypted);
        }
        catch { return null; }
    }

    public T? TryLoad<T>(TKey key, T? @default = null) where T : class {
        try {
            var text = TryRead(key);
            if (text is null) { return @default; }
            return JsonSerializer.Deserialize<T>(text, JsonOptions.Parse);
        }
        catch { return @default; }
    }

    public T? TryLoad<T>(TKey key, T? @default = null) where T : struct {
        try {
            var text = TryRead(key);
            T? value = text is null ? null : JsonSerializer.Deserialize<T>(text, JsonOptions.Parse);
            // A missing file, an unreadable file and a JSON null all end up as the default.
            return value ?? @default;
        }
        catch { return @default; }
    }

    protected virtual void TryWrite(TKey key, string? content) {
        var path = GetPath(key);
        var encoding = Encoding.UTF8;
        try {
            if (content is null) { File.Delete(path); return; }
            if (Password is not null) {
                var pass = encoding.GetBytes(Password);
                var salt = RandomNumberGenerator.GetBytes(8);
                var vector = RandomNumberGenerator.GetBytes(16);
                var data = encoding.GetBytes(content);
                using var aes = CreateAlgorithm(pass, salt);
                var encrypted = aes.EncryptCbc(data, vector, PaddingMode.PKCS7);
                // 8 bytes always encode to 12 base64 chars and 16 bytes to 24, which lets TryRead
                // split the parts at fixed offsets with no separator.
                content = Convert.ToBase64String(salt) + Convert.ToBase64String(vector) + Convert.ToBase64String(encrypted);
            }
            var directory = Path.GetDirectoryName(path);
            // Formatted keys may contain subfolders, so the whole directory chain is created
            // before writing.
            if (directory is not null) { Directory.CreateDirectory(directory); }
            File.WriteAllText(path, content, encoding);
        }
        catch { }
    }

    public void TrySave<T>(TKey key, T? value) where T : class {
        try {
            // The format options depend on whether the text will be encrypted; a null value
            // becomes a delete in TryWrite.
            var text = value is null ? null : JsonSerializer.Serialize(value, JsonOptions.Format(Password is not null));
            TryWrite(key, text);
        }
        catch { }
    }

    public void TrySave<T>(TKey key, T? value) where T : struct {
        try {
            var text = value is null ? null : JsonSerializer.Serialize(value, JsonOptions.Format(Password is not null));
            TryWrite(key, text);
        }
        catch { }
    }

    public IEnumerable<TKey> Keys {
        get {
            try {
                if (!Directory.Exists(Location)) { return []; }
                var files = Directory.GetFiles(Location, "*", SearchOption.AllDirectories);
                var list = new List<TKey>(files.Length);
                // Keys come out oldest write first, and files whose relative path the parser
                // rejects are skipped.
                foreach (var file in files.OrderBy(File.GetLastWriteTimeUtc)) {
                    if (TryGetKey(file, out var key)) { list.Add(key); }
                }
                return list;
            }
            catch { return []; }
        }
    }
}
