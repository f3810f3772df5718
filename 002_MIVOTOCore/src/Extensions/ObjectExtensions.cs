/*
 * Hashes an object by writing its runtime type with DataContractSerializer into memory, hashing
 * those bytes and returning Base64 text. The hash follows the serialized data, so objects that
 * serialize alike give the same string, and a type the serializer can't handle throws.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace MIVOTO.Core.Extensions
{
    public static class ObjectExtensions
    {
        public static string GetHash<T>(this object instance) where T : HashAlgorithm, new()
        {
            var provider = new T();
            return ComputeHash(instance, provider);
        }

        /// <summary>
        /// The key is set before hashing because keyed algorithms such as HMAC use it for the whole
        /// computation.
        /// </summary>
        public static string GetKeyedHash<T>(this object instance, byte[] key) where T : KeyedHashAlgorithm, new()
        {
            var provider = new T();
            provider.Key = key;
            return ComputeHash(instance, provider);
        }

        public static string GetMd5Hash(this object instance) => GetHash<MD5CryptoServiceProvider>(instance);

        public static string GetSha1Hash(this object instance) => GetHash<SHA1CryptoServiceProvider>(instance);

        private static string ComputeHash<T>(object instance, T cryptoServiceProvider) where T : HashAlgorithm, new()
        {
            var serializer = new DataContractSerializer(instance.GetType());

            using (var memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, instance);

                cryptoServiceProvider.ComputeHash(memoryStream.ToArray());

                return Convert.ToBase64String(cryptoServiceProvider.Hash);
            }
        }
    }
}
