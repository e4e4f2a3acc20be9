/*
 * Database model of one revocation row, mapped to and from the contract by EprdRevocModelServer in
 * ToDb and Read. The change, release and send timestamps are nullable, and SendToReg writes the
 * send time through SetWiderrufGesendet.
 */
using System;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Widerruf der Einwilligung (Tabelle EprdWiderruf).
  /// </summary>
  public class WiderrufModel
  {
    public string Id { get; set; }
    public string FkErfasser { get; set; }
    public int Status { get; set; }
    public DateTime ErstelltAm { get; set; }
    public DateTime? GeaendertAm { get; set; }
    public DateTime? FreigegebenAm { get; set; }
    public DateTime? GesendetAm { get; set; }
    public string KKPat { get; set; }
    public string VNrPat { get; set; }
    public DateTime GebDatumPat { get; set; }
    public string Geschlecht_Code { get; set; }
    public int EwReg { get; set; }
    public int EwSpei { get; set; }
    public int EwFrueh { get; set; }
    public int EwKhAw { get; set; }
  }
}
