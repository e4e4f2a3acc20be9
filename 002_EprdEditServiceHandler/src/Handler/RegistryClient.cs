using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EprdEditServiceHandler.Handler
{
  /// <summary>
  /// Anbindung an das Register (JSON per POST an {RegistryService}{call}). Nicht erreichbar -> Exception.
  /// </summary>
  internal static class RegistryClient
  {
    public static JObject Post(string call, object record) {
      var address = (string)new AppSettingsReader().GetValue("RegistryService", typeof(string));
      using (var client = new WebClient {Encoding = Encoding.UTF8}) {
        client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
        try {
          return JObject.Parse(client.UploadString(address + call, JsonConvert.SerializeObject(record)));
        }
        catch (WebException ex) when (ex.Response != null) {
          // Das Register hat geantwortet, aber mit Fehlerstatus: seine Antwort zählt
          using (var rdr = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8)) {
            return JObject.Parse(rdr.ReadToEnd());
          }
        }
      }
    }

    public static bool Accepted(JObject answer) {
      return answer.Value<bool?>("Accepted") == true;
    }

    /// <summary>Texte einer Fehler- oder Warnungsliste, je Zeile einer ("OP n: ..." bei Warnungen je OP)</summary>
    public static string Texts(JObject answer, string name) {
      var list = (JArray)answer[name];
      return string.Join("\r\n", list.Select(x => x is JObject o ? "OP " + o.Value<string>("Key") + ": " + o.Value<string>("Value") : (string)x));
    }
  }
}
