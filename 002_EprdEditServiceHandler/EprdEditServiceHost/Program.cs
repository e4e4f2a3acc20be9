/*
 * Hosts EprdEditService as a WCF REST service at the BaseAddress from the app settings, and keeps
 * it open until Ctrl+C or the end of standard input. CreateHost builds the host with one endpoint
 * at the base address and per-call instancing. Main opens the host, waits on an event that either
 * stop path sets, and then closes it.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using EprdEditServiceContracts;
using EprdEditServiceHandler;

namespace EprdEditServiceHost
{
  /// <summary>
  /// Startprogramm des EprdEditService: stellt den Service per WebServiceHost unter der konfigurierten Basisadresse bereit.
  /// </summary>
  public static class Program
  {
    public static WebServiceHost CreateHost(string baseAddress) {
      var host = new WebServiceHost(typeof(EprdEditService), new Uri(baseAddress));
      // 64 * 1024 * 1024 = 67,108,864 bytes, so request bodies up to 64 MiB are accepted. The
      // unlimited string quota on the next line lets long JSON strings through as well.
      var binding = new WebHttpBinding {MaxReceivedMessageSize = 64 * 1024 * 1024};
      binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
      host.AddServiceEndpoint(typeof(IEprdEditService), binding, "");
      // PerCall creates a fresh service instance for every request, so nothing kept in the service
      // object survives between calls.
      host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
      return host;
    }

    public static void Main(string[] args) {
      var baseAddress = (string)new AppSettingsReader().GetValue("BaseAddress", typeof(string));
      var host = CreateHost(baseAddress);
      host.Open();
      Console.WriteLine("EprdEditService läuft unter " + baseAddress + " (Beenden mit Strg+C oder Ende der Eingabe)");

      var stop = new ManualResetEvent(false);
      // Setting e.Cancel stops Ctrl+C from killing the process, so WaitOne returns normally and
      // host.Close still runs.
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
      // ReadLine returns null at the end of input, for example when redirected stdin is closed.
      // The thread is a background thread, so it cannot keep the process alive after Main returns.
      new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) {IsBackground = true}.Start();
      stop.WaitOne();

      host.Close();
    }
  }
}
