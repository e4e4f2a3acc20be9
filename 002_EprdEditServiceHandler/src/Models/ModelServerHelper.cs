using System;
using EprdEditDBRepository;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// Gemeinsamer Datenbankzugriff der *ModelServer: eine Verbindung = eine Transaktion, Rollback bei Fehler.
  /// </summary>
  internal static class ModelServerHelper
  {
    public static T Run<T>(Func<EprdEditDBHandler, T> work) {
      var db = new EprdEditDBHandler();
      db.OpenDB();
      var ok = false;
      try {
        var res = work(db);
        ok = true;
        return res;
      }
      finally {
        db.CloseDB(ok);
      }
    }
  }
}
