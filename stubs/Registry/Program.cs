// Stand-in for the outside arthroplasty registry: console start.
// Usage: Registry.exe; the prefix comes from App.config.
using System;
using System.Configuration;
using System.Threading;

namespace Registry {
  internal static class Program {
    private static int Main() {
      var prefixes = new[] {ConfigurationManager.AppSettings["RegistryService"]};
      var stop = new ManualResetEvent(false);
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
      var listener = RegistryServer.Start(prefixes);
      Console.WriteLine("Register (Stand-in) hört auf: " + string.Join(", ", prefixes) + " - Ende mit Strg+C");
      stop.WaitOne();
      listener.Close();
      Console.WriteLine("Register (Stand-in) beendet.");
      return 0;
    }
  }
}
