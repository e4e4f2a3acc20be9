using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using EprdEditServiceContracts;
using Newtonsoft.Json;
using SolveVex.Helper;
using Xunit;

// Service- und DB-Tests teilen sich die Test-DB-Datei (DBFile): Sammlungen nacheinander ausführen
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EprdEdit.Tests
{
  /// <summary>
  /// Der echte EprdEditService hinter WebServiceHost (EprdEditServiceHost.Program.CreateHost) mit frischer
  /// Test-DB und den beiden Stand-ins (Artikelservice primär + Failover, Register), alles aus tests/App.config.
  /// </summary>
  public class ServiceFixture : IDisposable
  {
    public static string Setting(string key) => ConfigurationManager.AppSettings[key];

    public HttpListener PrimaryArticles, FailoverArticles, Registry;
    public WebServiceHost Host;
    private string adminId;

    public ServiceFixture() {
      var dbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting("DBFile"));
      if (File.Exists(dbFile)) {
        File.Delete(dbFile);
      }
      PrimaryArticles = ArticleService.ArticleServer.Start(Setting("PrimaryArticleService"));
      FailoverArticles = ArticleService.ArticleServer.Start(Setting("FailoverArticleService"));
      Registry = global::Registry.RegistryServer.Start(Setting("RegistryService"));
      Host = EprdEditServiceHost.Program.CreateHost(Setting("EprdEditServiceEndpoint"));
      Host.Open();
    }

    /// <summary>Kanal für das, was der Client nicht als Kommando schickt (SayHello, Info, rohes JSON)</summary>
    public IEprdEditService Channel() {
      var factory = new ChannelFactory<IEprdEditService>(new WebHttpBinding(), Setting("EprdEditServiceEndpoint"));
      factory.Endpoint.Behaviors.Add(new WebHttpBehavior());
      return factory.CreateChannel();
    }

    /// <summary>Kommando über den Helper des Clients (EprdEditServiceHelper.ExecuteCommand)</summary>
    public JsonResult Send(string commandName, object param) {
      return EprdEditServiceHelper.ExecuteCommand(new JsonCommand(commandName, 1) {Param = JsonConvert.SerializeObject(param)});
    }

    /// <summary>Send mit erwartetem Status 0, Param als T</summary>
    public T Call<T>(string commandName, object param) {
      var res = Send(commandName, param);
      Assert.True(res.Status == 0, commandName + ": " + res.Message + " / " + res.Details);
      return JsonConvert.DeserializeObject<T>(res.Param ?? "null");
    }

    public void Ok(string commandName, object param) {
      Call<object>(commandName, param);
    }

    /// <summary>Id des Erst-Benutzers admin (für FkTypist)</summary>
    public string AdminId => adminId ?? (adminId = Call<Newtonsoft.Json.Linq.JObject>("LOGIN",
      new {UserName = "admin", Password = "admin123"}).Value<string>("UserId"));

    public void Dispose() {
      Host.Close();
      foreach (var l in new[] {PrimaryArticles, FailoverArticles, Registry}) {
        l.Close();
      }
    }
  }

  [CollectionDefinition("Service")]
  public class ServiceCollection : ICollectionFixture<ServiceFixture>
  {
  }
}
