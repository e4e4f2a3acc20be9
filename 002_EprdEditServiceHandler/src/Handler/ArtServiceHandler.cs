using System;
using System.Net;
using System.Text;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;

namespace EprdEditServiceHandler.Handler
{
  /// <summary>
  /// Anbindung an den Artikelservice (JSON über HTTP). Fehler bei der Kommunikation werden als Exception weitergereicht.
  /// </summary>
  public class ArtServiceHandler
  {
    private readonly string serviceAddress;

    public ArtServiceHandler(string serviceAddress) {
      this.serviceAddress = serviceAddress;
    }

    public ProductSearchResModel FindArtikel(string searchText) {
      using (var client = new WebClient {Encoding = Encoding.UTF8}) {
        var json = client.DownloadString(serviceAddress + "suche?text=" + Uri.EscapeDataString(searchText ?? ""));
        return JsonConvert.DeserializeObject<ProductSearchResModel>(json);
      }
    }
  }
}
