// Replacement of Save Game Free (BayatGames.SaveGameFree): each value in its own file under the save
// path, written through the serializer (JSON of public fields, by UnityEngine.JsonUtility) and, when
// Encode is set, the encoder: AES-256-CBC keyed from EncodePassword by PBKDF2 (SHA-256), with a random
// salt and IV stored before the cipher text, all as Base64.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BayatGames.SaveGameFree.Encoders;
using BayatGames.SaveGameFree.Serializers;
using UnityEngine;

namespace BayatGames.SaveGameFree
{
    public static class SaveGame
    {
        public static ISaveGameSerializer Serializer = new SaveGameJsonSerializer();
        public static ISaveGameEncoder Encoder = new SaveGameSimpleEncoder();
        public static bool Encode;
        public static string EncodePassword = "cargo-save-password";
        public static SaveGamePath SavePath = SaveGamePath.PersistentDataPath;

        /// <summary>
        /// Unlike Save Game Free, which throws ArgumentNullException for a null or empty
        /// identifier, this stub does not check it; an empty identifier makes PathOf return the
        /// save folder itself.
        /// </summary>
        public static void Save<T>(string identifier, T value)
        {
            var stream = new MemoryStream();
            Serializer.Serialize(value, stream, Encoding.UTF8);
            string text = Encoding.UTF8.GetString(stream.ToArray());
            string path = PathOf(identifier);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Encode ? Encoder.Encode(text, EncodePassword) : text);
        }

        /// <summary>What was saved under the identifier, or default(T) when nothing was.</summary>
        public static T Load<T>(string identifier)
        {
            // There is no identifier check here either: an empty identifier names the save folder,
            // and File.Exists is false for a folder, so Load returns default(T) instead of
            // throwing as Save Game Free does.
            string path = PathOf(identifier);
            if (!File.Exists(path))
            {
                return default(T);
            }
            string text = File.ReadAllText(path);
            text = Encode ? Encoder.Decode(text, EncodePassword) : text;
            return Serializer.Deserialize<T>(new MemoryStream(Encoding.UTF8.GetBytes(text)), Encoding.UTF8);
        }

        private static string PathOf(string identifier)
        {
            return Path.Combine(SavePath == SaveGamePath.DataPath ? Application.dataPath : Application.persistentDataPath, identifier);
        }
    }
}

namespace BayatGames.SaveGameFree.Serializers
{
    public class SaveGameJsonSerializer : ISaveGameSerializer
    {
        public void Serialize<T>(T obj, Stream stream, Encoding encoding)
        {
            byte[] json = encoding.GetBytes(JsonUtility.ToJson(obj));
            stream.Write(json, 0, json.Length);
        }

        public T Deserialize<T>(Stream stream, Encoding encoding)
        {
            return JsonUtility.FromJson<T>(new StreamReader(stream, encoding).ReadToEnd());
        }
    }
}

namespace BayatGames.SaveGameFree.Encoders
{
    public class SaveGameSimpleEncoder : ISaveGameEncoder
    {
        private const int SaltSize = 16, IvSize = 16, Iterations = 10000;

        public string Encode(string input, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (var aes = Aes.Create())
            {
                aes.Key = KeyOf(password, salt);
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(input ?? ""), aes.IV);
                return Convert.ToBase64String(salt.Concat(aes.IV).Concat(cipher).ToArray());
            }
        }

        /// <summary>Inverts Encode for the same password; a wrong one normally throws CryptographicException.</summary>
        public string Decode(string input, string password)
        {
            byte[] all = Convert.FromBase64String(input);
            if (all.Length < SaltSize + IvSize)
            {
                throw new CryptographicException("Encoded data is too short.");
            }
            using (var aes = Aes.Create())
            {
                aes.Key = KeyOf(password, all.Take(SaltSize).ToArray());
                return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(SaltSize + IvSize), all.AsSpan(SaltSize, IvSize)));
            }
        }

        private static byte[] KeyOf(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, Iterations, HashAlgorithmName.SHA256, 32);
        }
    }
}
