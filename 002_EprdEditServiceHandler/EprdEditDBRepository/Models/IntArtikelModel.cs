using System.Collections.Generic;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Interner Artikel mit seinen Idents (Artikelnummern, GTINs). ArtikelTyp und Hersteller sind die Texte der Schlüssel.
  /// </summary>
  public class IntArtikelModel
  {
    public string Id { get; set; }
    public string ArtikelTyp_Code { get; set; }
    public string ArtikelTyp { get; set; }
    public string Hersteller_Code { get; set; }
    public string Hersteller { get; set; }
    public string Bezeichnung { get; set; }
    public List<IntArtikelIdentModel> Idents { get; set; } = new List<IntArtikelIdentModel>();
  }

  public class IntArtikelIdentModel
  {
    public string Ident { get; set; }
    /// <summary>1 = primärer Ident</summary>
    public int IsPrim { get; set; }
  }
}
