/*
 * Models a key table and its values, each value pointing to its table through FkSchluessel;
 * ErstelleDB creates one Schluessel row per distinct name.
 */
using System.Collections.Generic;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Schlüsseltabelle (z.B. Geschlecht, Hersteller) mit ihren Werten.
  /// </summary>
  public class SchluesselModel
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public List<SchluesselWertModel> SchluesselWerte { get; set; } = new List<SchluesselWertModel>();
  }

  public class SchluesselWertModel
  {
    public string Id { get; set; }
    public string FkSchluessel { get; set; }
    public string Code { get; set; }
    public string Bezeichnung { get; set; }
  }
}
