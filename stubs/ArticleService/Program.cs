// Stand-in for the outside article (product) service: console start.
// Usage: ArticleService.exe; the prefixes come from App.config.
using System;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace ArticleService {
  internal static class Program {
    private static int Main() {
      var prefixes = new[] {"PrimaryArticleService", "FailoverArticleService"}
        .Select(k => ConfigurationManager.AppSettings[k]).ToArray();
      var stop = new ManualResetEvent(false);
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
      var listener = ArticleServer.Start(prefixes);
      Console.WriteLine("Artikelservice (Stand-in) hört auf: " + string.Join(", ", prefixes) + " - Ende mit Strg+C");
      stop.WaitOne();
      listener.Close();
      Console.WriteLine("Artikelservice (Stand-in) beendet.");
      return 0;
    }
  }
}
