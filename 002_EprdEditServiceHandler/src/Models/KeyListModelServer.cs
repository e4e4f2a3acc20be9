/*
 * Loads the key tables selected by KeyNameFilter into this dictionary-like model, one entry per
 * table name holding a code-to-description map. Read returns the number of tables, or -1 with the
 * message fields set.
 */
using System;
using System.Linq;
using EprdEditServiceContracts.CommandModels;
using xprocs;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// Schlüsseltabellen: this[Name] = {Code -> Bezeichnung}; KeyNameFilter null oder leer = alle Tabellen.
  /// </summary>
  public class KeyListModelServer : KeyListModel
  {
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      try {
        var keys = ModelServerHelper.Run(db => db.GetSchluessel(KeyNameFilter));
        // Cleared only after the query succeeded, so a failed read keeps the previous tables.
        Clear();
        foreach (var key in keys) {
          // ToDictionary throws on a duplicate Code within one table, which ends in the -1 path. A
          // repeated table name overwrites the earlier entry.
          this[key.Name] = key.SchluesselWerte.ToDictionary(v => v.Code, v => v.Bezeichnung);
        }
        return Count;
      }
      catch (Exception ex) {
        LastErrorMessage = "Fehler beim Lesen der Schlüsseltabellen.";
        LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
        return -1;
      }
    }
  }
}
