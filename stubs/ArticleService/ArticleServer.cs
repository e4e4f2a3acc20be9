// Stand-in for the outside article (product) service that EprdEditService asks through
// ArtServiceHandler (PrimaryArticleService / FailoverArticleService): GET {prefix}suche?text=<scan>
// looks the scanned text up in the shipped catalogue.csv (protocol: ArtServiceHandler).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ArticleService {
  public static class ArticleServer {
    private const char GroupSeparator = '\u001d';
    private static readonly char[] Separators = {GroupSeparator, '|'};
    private static readonly Lazy<List<string[]>> Catalogue = new Lazy<List<string[]>>(LoadCatalogue);

    /// <summary>Starts serving the prefixes in the background; Close() the listener to stop.</summary>
    public static HttpListener Start(params string[] prefixes) {
      var listener = new HttpListener();
      foreach (var prefix in prefixes) {
        listener.Prefixes.Add(prefix);
      }
      listener.Start();
      new Thread(() => Serve(listener)) {IsBackground = true, Name = "ArticleServer"}.Start();
      return listener;
    }

    private static void Serve(HttpListener listener) {
      while (listener.IsListening) {
        HttpListenerContext ctx;
        try {
          ctx = listener.GetContext();
        }
        catch (Exception) {
          return; // listener closed
        }
        ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
      }
    }

    private static void Handle(HttpListenerContext ctx) {
      var status = 200;
      string body;
      try {
        var raw = ctx.Request.RawUrl;
        var q = raw.IndexOf('?');
        var path = q < 0 ? raw : raw.Substring(0, q);
        if (ctx.Request.HttpMethod == "GET" && path.EndsWith("/suche")) {
          body = Search(QueryValue(q < 0 ? "" : raw.Substring(q + 1), "text") ?? "").ToString(Formatting.None);
        } else {
          status = 404;
          body = new JObject {["Error"] = "Unbekannter Aufruf: " + ctx.Request.HttpMethod + " " + path}.ToString(Formatting.None);
        }
      }
      catch (Exception ex) {
        status = 500;
        body = new JObject {["Error"] = ex.Message}.ToString(Formatting.None);
      }
      try {
        var bytes = Encoding.UTF8.GetBytes(body);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
      }
      catch (Exception) {
        // caller went away
      }
    }

    /// <summary>Answer for one scan text: parsed RefNumber/Lot/SerialNumber and the catalogue rows of the reference number.</summary>
    public static JObject Search(string text) {
      Parse(text, out var refNr, out var lot, out var serial);
      var gtin = refNr.Length > 0 && refNr.Length <= 14 && refNr.All(char.IsDigit) ? refNr.PadLeft(14, '0') : null;
      var hits = Catalogue.Value.Where(r => string.Equals(r[0], refNr, StringComparison.OrdinalIgnoreCase) || r[1] == gtin).ToList();
      return new JObject {
        ["RefNumber"] = refNr,
        ["Lot"] = lot,
        ["SerialNumber"] = serial,
        ["FoundProducts"] = hits.Count,
        ["Products"] = new JArray(hits.Select(r => new JObject {
          ["ProductNumber"] = r[0],
          ["ProductName"] = r[2],
          ["ProducerCode"] = r[3],
          ["Producer"] = r[4],
          ["ProductTypeCode"] = r[5],
          ["ProductType"] = r[5] == "1" ? "Hüftkomponente" : "Kniekomponente"
        }))
      };
    }

    /// <summary>GS1: "01"+14-digit GTIN, then "10"lot / "21"serial ended by GS, "|" or the end. Else the text is the reference number.</summary>
    private static void Parse(string text, out string refNr, out string lot, out string serial) {
      refNr = (text ?? "").Trim();
      lot = null;
      serial = null;
      var s = refNr;
      if (s.Length < 16 || !s.StartsWith("01") || !s.Substring(2, 14).All(char.IsDigit)) {
        return;
      }
      refNr = s.Substring(2, 14);
      var pos = 16;
      while (pos + 2 <= s.Length) {
        if (Array.IndexOf(Separators, s[pos]) >= 0) {
          pos++;
          continue;
        }
        var ai = s.Substring(pos, 2);
        if (ai != "10" && ai != "21") {
          break;
        }
        var end = s.IndexOfAny(Separators, pos + 2);
        if (end < 0) {
          end = s.Length;
        }
        if (ai == "10") {
          lot = s.Substring(pos + 2, end - pos - 2);
        } else {
          serial = s.Substring(pos + 2, end - pos - 2);
        }
        pos = end;
      }
    }

    private static string QueryValue(string query, string name) {
      foreach (var part in query.Split('&')) {
        var eq = part.IndexOf('=');
        if ((eq < 0 ? part : part.Substring(0, eq)) == name) {
          return Uri.UnescapeDataString((eq < 0 ? "" : part.Substring(eq + 1)).Replace('+', ' '));
        }
      }
      return null;
    }

    /// <summary>Rows ArticleNr;GTIN;ProductName;ProducerCode;Producer;ProductTypeCode from catalogue.csv beside the program.</summary>
    private static List<string[]> LoadCatalogue() {
      var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.csv");
      var text = File.ReadAllText(file, Encoding.UTF8);
      return text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                 .Select(l => l.Split(';')).Where(r => r.Length >= 6).ToList();
    }
  }
}
