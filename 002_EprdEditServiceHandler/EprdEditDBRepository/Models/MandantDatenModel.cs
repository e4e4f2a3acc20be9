/*
 * Carries the tenant record of a database: number and name, licence key, IkNr, Standort and a
 * numeric BsNr.
 */
namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Mandantendaten (eine Zeile je Datenbank).
  /// </summary>
  public class MandantDatenModel
  {
    public string Id { get; set; }
    public string MandantNr { get; set; }
    public string MandantName { get; set; }
    public string LizenzSchluessel { get; set; }
    public string IkNr { get; set; }
    public string Standort { get; set; }
    public int BsNr { get; set; }
  }
}
