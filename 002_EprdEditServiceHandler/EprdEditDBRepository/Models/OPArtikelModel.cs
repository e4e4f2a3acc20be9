/*
 * Describes one article used in an operation; FkEprdOperation links it to its operation, LfdNr
 * numbers it, and Menge is decimal alongside a unit code.
 */
namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Bei einer Operation verwendeter Artikel (Tabelle EprdOPArtikel).
  /// </summary>
  public class OPArtikelModel
  {
    public string Id { get; set; }
    public string FkEprdOperation { get; set; }
    public int LfdNr { get; set; }
    public string ArtikelNr { get; set; }
    public string ArtikelTyp_Code { get; set; }
    public string Hersteller_Code { get; set; }
    public string Bezeichnung { get; set; }
    public string Charge { get; set; }
    public decimal Menge { get; set; }
    public string Einheit_Code { get; set; }
    public string SerienNr { get; set; }
  }
}
