/*
 * Holds one operation of a case, linked to it by FkEprdFall, with joint, side and procedure codes,
 * the surgeon's name fields and the articles used.
 */
using System;
using System.Collections.Generic;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Operation eines Falls (Tabelle EprdOperation). ASA_Code, QualImp_Code und EndoCert_Code gibt es ab DB-Version 4.0.1.
  /// </summary>
  public class OperationModel
  {
    public string Id { get; set; }
    public string FkEprdFall { get; set; }
    public int OPNummer { get; set; }
    public DateTime OPDatum { get; set; }
    public string Gelenk_Code { get; set; }
    public string Seite_Code { get; set; }
    public string ArtEingriff_Code { get; set; }
    public string VorOP_Code { get; set; }
    public string Wechselgrund_Code { get; set; }
    /// <summary>
    /// Nullable, so an unanswered value stays apart from 0.
    /// </summary>
    public int? ZweiZeitWechsel { get; set; }
    public string ArztTitel { get; set; }
    public string ArztVorname { get; set; }
    public string ArztNachname { get; set; }
    public string Freitext { get; set; }
    public string ASA_Code { get; set; }
    public string QualImp_Code { get; set; }
    public string EndoCert_Code { get; set; }
    /// <summary>
    /// Starts as an empty list so articles can be added without a null check.
    /// </summary>
    public List<OPArtikelModel> OPArtikel { get; set; } = new List<OPArtikelModel>();
  }
}
