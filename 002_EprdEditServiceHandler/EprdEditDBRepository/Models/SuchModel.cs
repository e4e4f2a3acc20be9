using System.Collections.Generic;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Suchparameter: bis zu drei Filter (Feld = Optionsname des Clients, Wert) und die gewünschte Seite.
  /// </summary>
  public class SuchModel
  {
    public string SuchFeld1 { get; set; }
    public string SuchFeld2 { get; set; }
    public string SuchFeld3 { get; set; }
    public string SuchWert1 { get; set; }
    public string SuchWert2 { get; set; }
    public string SuchWert3 { get; set; }
    public int ZeilenProSeite { get; set; }
    /// <summary>1-basiert; kleiner 1 gilt als 1</summary>
    public int AnzeigeSeite { get; set; }
  }

  /// <summary>
  /// Eine Seite des Suchergebnisses und die Anzahl aller Zeilen, auf die die Filter passen.
  /// </summary>
  public class SuchErgebnisModel<T>
  {
    public int AnzahlGefilterteZeilen { get; set; }
    public List<T> Zeilen { get; set; } = new List<T>();
  }
}
