/*
 * Id stays 0 until InsertSelbstAuskunft sets it from last_insert_rowid; AuftragsNr is written at
 * insert and by SetSelbstAuskunftGesendet, never by UpdateSelbstAuskunft.
 */
using System;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Selbstauskunft (Tabelle EprdSelbstAuskunft); die Id vergibt die Datenbank.
  /// </summary>
  public class SelbstAuskunftModel
  {
    public int Id { get; set; }
    public string FkErfasser { get; set; }
    public int Status { get; set; }
    public DateTime ErstelltAm { get; set; }
    public DateTime? GeaendertAm { get; set; }
    public DateTime? FreigegebenAm { get; set; }
    public DateTime? GesendetAm { get; set; }
    public string NamePat { get; set; }
    public string VNrPat { get; set; }
    public DateTime GebDatumPat { get; set; }
    public string Geschlecht_Code { get; set; }
    public string AuftragsNr { get; set; }
  }
}
