/*
 * Holds one case row with its patient, address, consent and validation fields and the list of its
 * operations, which makes it the root of the case, operation and article hierarchy.
 */
using System;
using System.Collections.Generic;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// EPRD-Fall (Tabelle EprdFall) mit seinen Operationen.
  /// </summary>
  public class FallModel
  {
    public string Id { get; set; }
    public string FkErfasser { get; set; }
    public int Status { get; set; }
    public DateTime ErstelltAm { get; set; }
    /// <summary>
    /// The nullable timestamps stay null until the case is changed, released or sent, while
    /// ErstelltAm is required.
    /// </summary>
    public DateTime? GeaendertAm { get; set; }
    public DateTime? FreigegebenAm { get; set; }
    public DateTime? GesendetAm { get; set; }
    public DateTime AufnDatum { get; set; }
    public string SatzId { get; set; }
    public int Version { get; set; }
    public string KhIntKennz { get; set; }
    public string KKPat { get; set; }
    public string VNrPat { get; set; }
    public DateTime GebDatumPat { get; set; }
    public string Geschlecht_Code { get; set; }
    public string Titel { get; set; }
    public string Vorname { get; set; }
    public string Nachname { get; set; }
    public string Strasse { get; set; }
    public string PLZ { get; set; }
    public string Ort { get; set; }
    public int EwReg { get; set; }
    public int EwSpei { get; set; }
    public int EwFrueh { get; set; }
    public int? EwKhAw { get; set; }
    public string Info { get; set; }
    /// <summary>
    /// These flags are nullable ints, so null is kept apart from 0.
    /// </summary>
    public int? Valide { get; set; }
    public int? Active_Flag { get; set; }
    public int? Uebertragen { get; set; }
    public int? KoerperGroesse { get; set; }
    public int? KoerperGewicht { get; set; }
    /// <summary>
    /// Starts as an empty list so a new case can take operations without a null check.
    /// </summary>
    public List<OperationModel> Operationen { get; set; } = new List<OperationModel>();
  }
}
