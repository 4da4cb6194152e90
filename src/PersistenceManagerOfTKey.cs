namespace Valnovan.Monitoring.Agent;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

using Model;

/// <summary>
/// Implements a generalized key-value based persistence manager.
/// </summary>
/// <typeparam name="TKey">The type of key used by this manager.</typeparam>
public class PersistenceManager<TKey>
{

    /// <summary>
    /// Defines a delegate used for formatting a file name for a key.
    /// This must be the reverse of the <see cref="Parser"/>.
    /// </summary>
    public delegate string Formatter(TKey key);

    /// <summary>
    /// Defines a delegate used for parsing a file name to its key.
    /// This must be the reverse of the <see cref="Formatter"/>.
    /// </summary>
    public delegate bool Parser(string text, out TKey key);

    /// <summary>
    /// The underlying parser.
    /// </summary>
    private readonly Parser parser;

    /// <summary>
    /// The underlying formatter.
    /// </summary>
    private readonly Formatter formatter;

    /// <summary>
    /// Creates a manager whose file names are made by the formatter and read back by the parser.
    /// </summary>
    public PersistenceManager(Parser parser, Formatter formatter)
    {
        this.parser = parser;
        this.formatter = formatter;
    }

    /// <summary>
    /// The location that content will be stored in.
    /// </summary>
    public string Location { get; init; }

    /// <summary>
    /// The password to use for content encryption, or <c>null</c> to denote
    /// unencrypted storage.
    /// </summary>
    public string? Password { get; init; } = GetDefaultPassword();


    /// <summary>
    /// The JSON parse options for this manager.
    /// </summary>
    public JsonTypes Parse => JsonTypes.Parse;

    /// <summary>
    /// The JSON format options for this manager.
    /// </summary>
    public JsonTypes Format => JsonTypes.Format(Password != null);

    /// <summary>
    /// Creates a default password to use for content encryption.
    /// </summary>
    private static string GetDefaultPassword() =>
        "<default-password>";

    /// <summary>
    /// Gets the local file path for a key.
    /// </summary>
    protected virtual string GetPath(TKey key) =>
        Path.Combine(this.Location, formatter(key));

    /// <summary>
    /// Determines if a path can decode to a key.
    /// </summary>
    protected virtual bool TryGetKey(string path, out TKey key) =>
        parser(Path.GetRelativePath(this.Location, path), out key);

    /// <summary>
    /// Creates a new aes encryption algorithm given a password and salt.
    /// </summary>
    private static Aes CreateAlgorithm(
            ReadOnlySpan<byte> password, ReadOnlySpan<byte> salt)
    {
        var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes
                .Pbkdf2(password, salt, 10, HashAlgorithmName.SHA1, 32);
        return aes;
    }

    /// <summary>
    /// Attempts to read content for a key.
    /// </summary>
    protected virtual string? TryRead(TKey key)
    {
        var path = GetPath(key);
        var encoding = Encoding.UTF8;
        try
        {
            if (!File.Exists(path))
                return null;
            var content = File.ReadAllText(path, encoding);
            if (this.Password == null) // no password = no encryption
                return content;
            if (content.Length < 36) // too small!
                return null;
            var password = encoding.GetBytes(this.Password);
            var salt = Convert.FromBase64String(content[ 0..12]);
            var iv = Convert.FromBase64String(content[12..36]);
            var cipher = Convert.FromBase64String(content[36..  ]);
            using var aes = CreateAlgorithm(password, salt);
            var buffer = aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7);
            return encoding.GetString(buffer);
        } catch
        {
            return null;
        }
    }

    /// <summary>
    /// Attempts to load a value from the manager.
    /// </summary>
    public T? TryLoad<T>(
            TKey key, JsonTypeInfo<T> info, T? @default = null) where T : class
    {
        try
        {
            var content = TryRead(key);
            if (content == null)
                return @default;
            return JsonSerializer.Deserialize<T>(content, info);
        } catch
        {
            return @default;
        }
    }

    /// <summary>
    /// Attempts to load a value from the manager.
    /// </summary>
    public T? TryLoad<T>(
            TKey key, JsonTypeInfo<T> info, T? @default = default) where T : struct
    {
        try
        {
            var content = TryRead(key);
            if (content == null)
                return @default;
            return JsonSerializer.Deserialize<T>(content, info);
        } catch
        {
            return @default;
        }
    }

    /// <summary>
    /// Attempts to write content for a key.
    /// This will delete the file if the content is <c>null</c>.
    /// </summary>
    protected virtual void TryWrite(TKey key, string? content)
    {
        var path = GetPath(key);
        var encoding = Encoding.UTF8;
        try
        {
            if (content == null)
            {
                File.Delete(path);
            } else {
                if (this.Password != null) // null = no encryption
                {
                    var password = encoding.GetBytes(this.Password);
                    // Note: 8 byte SALT is 64 bits
                    var salt = RandomNumberGenerator.GetBytes(8);
                    // Note: 16 byte IV is 128 bits
                    var iv = RandomNumberGenerator.GetBytes(16);
                    var plain = encoding.GetBytes(content);
                    using var aes = CreateAlgorithm(password, salt);
                    var cipher = aes.EncryptCbc(plain, iv, PaddingMode.PKCS7);
                    content = Convert.ToBase64String(salt)
                            + Convert.ToBase64String(iv)
                            + Convert.ToBase64String(cipher);
                }
                var dir = Path.GetDirectoryName(path);
                if (dir != null) // avoid null reference warning
                    Directory.CreateDirectory(dir);
                File.WriteAllText(path, content, encoding);
            }
        } catch
        {
        }
    }

    /// <summary>
    /// Attempts to save a value to the manager.
    /// </summary>
    public void TrySave<T>(TKey key, JsonTypeInfo<T> info, T value) where T : class
    {
        try
        {
            var content = value == null ? null
                    : JsonSerializer.Serialize(value, info);
            TryWrite(key, content);
        } catch
        {
        }
    }

    /// <summary>
    /// Attempts to save a value to the manager.
    /// </summary>
    public void TrySave<T>(TKey key, JsonTypeInfo<T> info, T? value) where T : struct
    {
        try
        {
            var content = value == null ? null
                    : JsonSerializer.Serialize(value.Value, info);
            TryWrite(key, content);
        } catch
        {
        }
    }

    /// <summary>
    /// Gets the current stored keys.
    /// </summary>
    public IEnumerable<TKey> Keys {
        get {
            try
            {
                if (!Directory.Exists(this.Location))
                    return Array.Empty<TKey>();
                var paths = Directory
                        .GetFiles(this.Location, "*", SearchOption.AllDirectories);
                var result = new List<TKey>(paths.Length);
                foreach (var path in paths.OrderBy(File.GetLastWriteTimeUtc))
                {
                    if (TryGetKey(path, out var key))
                        result.Add(key);
                }
                return result;
            } catch
            {
                return Array.Empty<TKey>();
            }
        }
    }
}
