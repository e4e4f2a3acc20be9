using EprdEditDBRepository;

namespace EprdEditServiceHandler.Properties
{
  /// <summary>
  /// Ressourcen des Service. Die Datenbank-Skripte liegen bei der Datenbankstruktur im Repository (DBSkripte).
  /// </summary>
  internal static class Resources
  {
    /// <summary>
    /// SQL-Skript: Datenbank 4.0 -> 4.0.1 (ASA, Qualitätsimplantat und EndoCert je Operation; Version "4.0.1").
    /// </summary>
    internal static string UpdateStructure_4n0_1 => DBSkripte.UpdateStructure_4n0_1;
  }
}
