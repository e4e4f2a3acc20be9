/*
 * Encrypts the Param string of a command and of its result with a single AES key per command. On
 * the client, EncryptCommand makes the key, stores it in the command and returns it. On the
 * server, DecryptCommand returns that same key, which must then be handed to EncryptResult. The
 * client passes the key it kept to DecryptResult. A null Param stays null at every step.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EprdEditServiceContracts {
  /// <summary>
  /// Per-command AES key (256 bit, CBC, PKCS7). The key travels base64-encoded in JsonCommand.Key;
  /// each encrypted Param is base64(IV + cipher text) with a fresh IV.
  /// </summary>
  public static class CommandHelper {
    // Client
    public static string EncryptCommand(JsonCommand cmd) {
      string key;
      using (var aes = Aes.Create()) {
        // Setting KeySize before GenerateKey yields a 32-byte key, which is 44 characters in
        // base64.
        aes.KeySize = 256;
        aes.GenerateKey();
        key = Convert.ToBase64String(aes.Key);
      }
      cmd.Key = key;
      if (cmd.Param != null) {
        cmd.Param = Encrypt(cmd.Param, key);
      }
      return key;
    }

    // Server
    public static string DecryptCommand(JsonCommand cmd) {
      if (cmd.Param != null) {
        cmd.Param = Decrypt(cmd.Param, cmd.Key);
      }
      return cmd.Key;
    }

    // Server
    public static void EncryptResult(JsonResult result, string key) {
      if (result.Param != null) {
        result.Param = Encrypt(result.Param, key);
      }
    }

    // Client
    public static void DecryptResult(JsonResult result, string key) {
      if (result.Param != null) {
        result.Param = Decrypt(result.Param, key);
      }
    }

    private static string Encrypt(string plain, string key) {
      using (var aes = Aes.Create()) {
        aes.Key = Convert.FromBase64String(key);
        aes.GenerateIV();
        using (var ms = new MemoryStream()) {
          // The IV is written in clear ahead of the cipher text, so Decrypt can read it back from
          // the first 16 bytes.
          ms.Write(aes.IV, 0, aes.IV.Length);
          using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
            var data = Encoding.UTF8.GetBytes(plain);
            cs.Write(data, 0, data.Length);
          }
          // ToArray runs only after the CryptoStream is disposed, which writes the last padded
          // block. For example, 5 bytes of text give 16 IV bytes plus one 16-byte block, which is
          // 44 base64 characters.
          return Convert.ToBase64String(ms.ToArray());
        }
      }
    }

    private static string Decrypt(string cipher, string key) {
      var data = Convert.FromBase64String(cipher);
      using (var aes = Aes.Create()) {
        aes.Key = Convert.FromBase64String(key);
        // BlockSize is 128 bits, so the IV is 16 bytes, the same length that Encrypt wrote.
        var iv = new byte[aes.BlockSize / 8];
        Array.Copy(data, iv, iv.Length);
        aes.IV = iv;
        using (var dec = aes.CreateDecryptor()) {
          // Data shorter than 16 bytes makes Array.Copy throw. A wrong key or changed bytes
          // usually fails the padding check with a CryptographicException. None of these
          // exceptions is caught here.
          var plain = dec.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
          return Encoding.UTF8.GetString(plain);
        }
      }
    }
  }
}
