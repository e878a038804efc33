/*
 * Keeps gzip-compressed content and localization files in the persistent data folder and loads
 * them into the game. DownloadFromURLs downloads each server-listed file whose MD5 differs from
 * the kept copy's, checks the download against the server's MD5 and writes it. It then runs
 * Download, which unzips and loads the three known files and skips any that are unchanged since
 * their last load. AllDownloaded stays false until Download gets through every file, and any
 * failure ends the run through OnDownloadError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using InGame.Utils;
using Lanes;

public static class Downloader {

  /// <summary>
  /// Download loads only these three names, in this order; other names in the url map are fetched
  /// and kept but never loaded.
  /// </summary>
  static readonly string[] Files = { Globals.ContentFile, Globals.MetaContentFile, Globals.LocalizationFile };

  static readonly Dictionary<string, string> loaded = new Dictionary<string, string>();

  public static bool AllDownloaded { get; private set; }

  static string ContentFolder {
    get { return Path.Combine(Application.persistentDataPath, "Content"); }
  }

  static string KeptPath(string filename) {
    return Path.Combine(ContentFolder, filename);
  }

  /// <summary>
  /// Gives lowercase hex with no dashes: BitConverter turns bytes 9E 0A into "9E-0A", which becomes
  /// "9e0a", the form compared with the server's checksums.
  /// </summary>
  static string Checksum(byte[] bytes) {
    using (MD5 md5 = MD5.Create()) {
      return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
    }
  }

  static string KeptChecksum(string filename) {
    string path = KeptPath(filename);
    return File.Exists(path) ? Checksum(File.ReadAllBytes(path)) : string.Empty;
  }

  /// <summary>
  /// The checksums of the kept copies, sent with the login so the server knows what the client has.
  /// </summary>
  public static Dictionary<string, object> LoadContentChecksum() {
    var chk = new Dictionary<string, object>();
    foreach (string filename in Files) {
      chk[filename] = KeptChecksum(filename);
    }
    return chk;
  }

  /// <summary>
  /// Takes the second space-separated token of the STATUS header, so "HTTP/1.1 404 Not Found" gives
  /// 404; missing headers, no STATUS entry or a non-numeric token give 0.
  /// </summary>
  public static int getResponseCode(WWW www) {
    string status;
    if (www.responseHeaders == null || !www.responseHeaders.TryGetValue("STATUS", out status)) {
      return 0;
    }
    string[] tokens = status.Split(' ');
    int code;
    return tokens.Length > 1 && Int32.TryParse(tokens[1], out code) ? code : 0;
  }

  /// <summary>
  /// Fetches every file whose checksum differs from the kept copy's, keeps it, and loads the content.
  /// </summary>
  public static IEnumerator DownloadFromURLs(Dictionary<string, object> chk, Dictionary<string, object> urls) {
    AllDownloaded = false;
    foreach (var kv in urls) {
      string filename = kv.Key;
      string checksum = chk.ContainsKey(filename) ? chk[filename].ToString() : string.Empty;
      if (checksum != KeptChecksum(filename)) {
        Debug.Log("Downloader : downloading " + filename + " from " + kv.Value);
        WWW www = new WWW(kv.Value.ToString());
        yield return www;
        // The MD5 is taken over the raw, still compressed bytes, which is what KeptChecksum later
        // reads back from disk. An error or a mismatch ends the whole run: files written earlier
        // in it stay on disk and nothing is loaded.
        if (!string.IsNullOrEmpty(www.error) || Checksum(www.bytes) != checksum) {
          OnDownloadError(filename, string.IsNullOrEmpty(www.error) ? "checksum mismatch" : www.error);
          yield break;
        }
        Directory.CreateDirectory(ContentFolder);
        File.WriteAllBytes(KeptPath(filename), www.bytes);
      } else {
        Debug.Log("Downloader : " + filename + " unchanged, using the kept copy");
      }
    }
    yield return Download();
  }

  /// <summary>
  /// Loads the kept copies into the game's content.
  /// </summary>
  public static IEnumerator Download() {
    AllDownloaded = false;
    foreach (string filename in Files) {
      string path = KeptPath(filename);
      if (!File.Exists(path)) {
        OnDownloadError(filename, "no kept copy");
        yield break;
      }
      byte[] bytes = File.ReadAllBytes(path);
      string checksum = Checksum(bytes);
      string current;
      if (loaded.TryGetValue(filename, out current) && current == checksum) {
        continue;
      }
      Load(filename, Unzip(bytes));
      // The checksum is recorded only after Load returns, so a load that throws leaves the file to
      // be tried again on the next call.
      loaded[filename] = checksum;
      yield return null;
    }
    AllDownloaded = true;
  }

  /// <summary>
  /// True when the server's new checksum differs from the kept copy's, so the content has to be fetched again.
  /// </summary>
  public static bool onChecksumUpdated(string filename, string checksum) {
    return KeptChecksum(filename) != checksum;
  }

  static string Unzip(byte[] bytes) {
    using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
    using (var reader = new StreamReader(gzip, Encoding.UTF8)) {
      return reader.ReadToEnd();
    }
  }

  /// <summary>
  /// Invalidate runs before LoadContent for both content stores; a name outside the three known
  /// ones is only logged.
  /// </summary>
  static void Load(string filename, string text) {
    if (filename == Globals.ContentFile) {
      CoreContent.Invalidate();
      CoreContent.LoadContent(text);
    } else if (filename == Globals.MetaContentFile) {
      Content.Invalidate();
      Content.LoadContent(text);
    } else if (filename == Globals.LocalizationFile) {
      LocUtils.Load(text);
    }
    Debug.Log("Downloader : loaded " + filename);
  }

  static void OnDownloadError(string filename, string error) {
    Debug.LogError("Downloader : can't get " + filename + " : " + error);
    // The error code is set before the broadcast so that GAME_ON_ERROR listeners already see it.
    ConnectionError.lastError = ConnectionError.ERROR_CONTENT_DOWNLOAD;
    Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);
  }
}
