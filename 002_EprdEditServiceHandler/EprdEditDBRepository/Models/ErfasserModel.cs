using System.Collections.Generic;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Benutzer (Erfasser). Passwort ist der gesalzene MD5-Hash; Rollen: Rollen-Code -> Rollenname.
  /// </summary>
  public class ErfasserModel
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Benutzer { get; set; }
    public int Gesperrt { get; set; }
    public string Passwort { get; set; }
    public Dictionary<string, string> Rollen { get; set; } = new Dictionary<string, string>();
  }
}
