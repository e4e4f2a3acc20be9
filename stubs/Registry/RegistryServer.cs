// Stand-in for the outside arthroplasty registry that EprdEditService's *ModelServer classes send
// to (setting RegistryService): POST {prefix}plausi | fall | storno | widerruf | selbstauskunft with
// a JSON record; checks what the record itself shows and answers (protocol: Handler/RegistryClient).
// State (record ids, versions, order numbers) lives in memory only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Registry {
  public static class RegistryServer {
    private static readonly object Sync = new object();
    private static readonly Dictionary<string, int> Versions = new Dictionary<string, int>(); // RecordId -> Version
    private static readonly HashSet<string> Reversed = new HashSet<string>();
    private static int orderCounter;

    /// <summary>Starts serving the prefixes in the background; Close() the listener to stop.</summary>
    public static HttpListener Start(params string[] prefixes) {
      var listener = new HttpListener();
      foreach (var prefix in prefixes) {
        listener.Prefixes.Add(prefix);
      }
      listener.Start();
      new Thread(() => Serve(listener)) {IsBackground = true, Name = "RegistryServer"}.Start();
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
      JObject answer;
      try {
        string body;
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) {
          body = reader.ReadToEnd();
        }
        var call = ctx.Request.Url.AbsolutePath.TrimEnd('/').Split('/').Last();
        answer = ctx.Request.HttpMethod == "POST" ? Answer(call, JObject.Parse(body)) : null;
        if (answer == null) {
          status = 404;
          answer = Rejected("Unbekannter Aufruf: " + ctx.Request.HttpMethod + " " + call);
        }
      }
      catch (Exception ex) {
        status = 400;
        answer = Rejected("Datensatz nicht lesbar: " + ex.Message);
      }
      try {
        var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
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

    /// <summary>The registry's answer to one call; null for an unknown call.</summary>
    public static JObject Answer(string call, JObject record) {
      var errors = new List<string>();
      var warnings = new JArray();
      switch (call) {
        case "plausi":
          CheckCase(record, false, errors, warnings);
          return new JObject {["ResultState"] = errors.Count > 0 ? -1 : 0, ["Warnings"] = warnings, ["Errors"] = new JArray(errors)};
        case "fall":
          CheckCase(record, true, errors, warnings);
          if (errors.Count > 0) {
            return new JObject {["Accepted"] = false, ["Errors"] = new JArray(errors), ["Warnings"] = warnings};
          }
          lock (Sync) {
            // a record the registry holds is sent again with its RecordId as SetId: new version
            var id = Str(record["SetId"]);
            if (!Versions.ContainsKey(id) || Reversed.Contains(id)) {
              id = Guid.NewGuid().ToString();
              Versions[id] = 0;
            }
            Versions[id]++;
            return new JObject {["Accepted"] = true, ["RecordId"] = id, ["Version"] = Versions[id], ["Errors"] = new JArray(), ["Warnings"] = warnings};
          }
        case "storno":
          lock (Sync) {
            var id = Str(record["RecordId"]);
            if (!Versions.ContainsKey(id)) {
              return Rejected("Datensatz '" + id + "' ist im Register nicht bekannt.");
            }
            if (!Reversed.Add(id)) {
              return Rejected("Datensatz '" + id + "' ist bereits storniert.");
            }
            return new JObject {["Accepted"] = true, ["Errors"] = new JArray()};
          }
        case "widerruf":
          CheckPatient(record, errors);
          if (Str(record["AssentReg"]) == "1") {
            warnings.Add("Einwilligung zur Registermeldung ist noch gesetzt (AssentReg = 1); der Widerruf hebt sie auf.");
          }
          return new JObject {["Accepted"] = errors.Count == 0, ["Warnings"] = warnings, ["Errors"] = new JArray(errors)};
        case "selbstauskunft":
          if (Str(record["NamePat"]).Trim().Length == 0) {
            errors.Add("Name und Anschrift des Patienten (NamePat) fehlen.");
          }
          CheckPatient(record, errors, false);
          if (errors.Count > 0) {
            return Rejected(errors.ToArray());
          }
          lock (Sync) {
            return new JObject {["Accepted"] = true, ["OrderNr"] = "SA-" + DateTime.Today.ToString("yyyyMMdd") + "-" + (++orderCounter).ToString("D4"), ["Errors"] = new JArray()};
          }
        default:
          return null;
      }
    }

    private static void CheckCase(JObject c, bool transfer, List<string> errors, JArray warnings) {
      CheckPatient(c, errors);
      var birthday = Date(c["Birthday"]);
      var entry = Date(c["EntryDate"]);
      if (birthday != null && (entry == null || birthday >= entry)) {
        errors.Add("Das Geburtsdatum muss vor dem Aufnahmedatum liegen.");
      }
      if (transfer && Str(c["AssentReg"]) != "1") {
        errors.Add("Ohne Einwilligung zur Registermeldung (AssentReg = 1) nimmt das Register den Fall nicht an.");
      }
      var surgeries = c["Surgeries"] as JArray ?? new JArray();
      if (surgeries.Count == 0) {
        errors.Add("Der Fall enthält keine Operation.");
      }
      foreach (var s in surgeries) {
        var nr = Str(s["Number"]);
        var date = Date(s["SurgeryDate"]);
        if (date == null || (birthday != null && date < birthday)) {
          errors.Add("OP " + nr + ": OP-Datum fehlt oder liegt vor dem Geburtsdatum.");
        } else if (date < DateTime.Today.AddYears(-2)) {
          warnings.Add(new JObject {["Key"] = nr, ["Value"] = "Das OP-Datum liegt mehr als 2 Jahre zurück."});
        }
        // the first stage of a two-stage change (type 4, TwiceTimeChange 2) has no articles
        var twoStageFirst = Str(s["SurgeryTypeCode"]) == "4" && Str(s["TwiceTimeChange"]) == "2";
        if (!twoStageFirst && !((s["Articles"] as JArray)?.Count > 0)) {
          if (transfer) {
            errors.Add("OP " + nr + ": keine Artikel erfasst.");
          } else {
            warnings.Add(new JObject {["Key"] = nr, ["Value"] = "Keine Artikel erfasst."});
          }
        }
      }
    }

    private static void CheckPatient(JObject r, List<string> errors, bool withInstitution = true) {
      if (withInstitution && !Regex.IsMatch(Str(r["InsuranceInstitutionNr"]), @"^\d{9}$")) {
        errors.Add("Das Institutionskennzeichen der Krankenkasse (InsuranceInstitutionNr) muss 9 Ziffern haben.");
      }
      if (Str(r["InsuranceNr"]).Trim().Length == 0) {
        errors.Add("Die Versichertennummer (InsuranceNr) fehlt.");
      }
      var birthday = Date(r["Birthday"]);
      if (birthday == null || birthday > DateTime.Today) {
        errors.Add("Das Geburtsdatum fehlt oder liegt in der Zukunft.");
      }
    }

    private static JObject Rejected(params string[] errors) {
      return new JObject {["Accepted"] = false, ["Errors"] = new JArray(errors)};
    }

    private static string Str(JToken t) {
      return t is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) ?? "" : "";
    }

    private static DateTime? Date(JToken t) {
      try {
        var d = t is JValue v && v.Value != null ? v.Value<DateTime>() : default(DateTime);
        return d == default(DateTime) ? (DateTime?) null : d;
      }
      catch (Exception) {
        return null;
      }
    }
  }
}
