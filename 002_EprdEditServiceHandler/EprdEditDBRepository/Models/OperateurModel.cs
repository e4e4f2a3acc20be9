namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Operateur (Arzt), aus dem die Namen in eine Operation übernommen werden.
  /// </summary>
  public class OperateurModel
  {
    public string Id { get; set; }
    public string Titel { get; set; }
    public string Vorname { get; set; }
    public string Nachname { get; set; }
  }
}
