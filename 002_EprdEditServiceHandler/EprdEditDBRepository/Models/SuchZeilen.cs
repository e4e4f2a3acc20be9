/*
 * Flat row models that the repository fills for search result lists: cases, revocations,
 * self-disclosures and internal articles. None of them has behaviour. The repository sets the
 * properties and the callers only read them. Every row model here uses a string Id except
 * SelbstAuskunftZeileModel, where Id is an int.
 */
using System;

namespace EprdEditDBRepository.Models
{
  /// <summary>
  /// Zeile der Fallsuche. PatName = "Nachname, Vorname", OPDatum = frühestes OP-Datum, AlterAufn = Alter bei Aufnahme.
  /// </summary>
  public class FallZeileModel
  {
    public string Id { get; set; }
    public int Status { get; set; }
    public DateTime ErstelltAm { get; set; }
    public DateTime AufnDatum { get; set; }
    public string Erfasser { get; set; }
    public string KhIntKennz { get; set; }
    public string KKPat { get; set; }
    public string PatName { get; set; }
    /// <summary>
    /// Nullable, unlike the other dates in this row, so a case row can arrive without a surgery
    /// date.
    /// </summary>
    public DateTime? OPDatum { get; set; }
    public string VNrPat { get; set; }
    public int AlterAufn { get; set; }
    public DateTime GebDatumPat { get; set; }
    public string Geschlecht_Code { get; set; }
    /// <summary>
    /// The four EW values are plain ints here. The case database model's EwKhAw is nullable, and
    /// EprdCaseModelServer maps its null to -1, but this row cannot carry a null.
    /// </summary>
    public int EWReg { get; set; }
    public int EWSpei { get; set; }
    public int EWFrueh { get; set; }
    public int EWKhAw { get; set; }
    public int Uebertragen { get; set; }
  }

  /// <summary>
  /// Row of the revocation search. It has the same consent fields as the case row, but no patient
  /// name, admission date, surgery date or transfer flag.
  /// </summary>
  public class WiderrufZeileModel
  {
    public string Id { get; set; }
    public int Status { get; set; }
    public DateTime ErstelltAm { get; set; }
    public string Erfasser { get; set; }
    public string KKPat { get; set; }
    public string VNrPat { get; set; }
    public DateTime GebDatumPat { get; set; }
    public string Geschlecht_Code { get; set; }
    public int EWReg { get; set; }
    public int EWSpei { get; set; }
    public int EWFrueh { get; set; }
    public int EWKhAw { get; set; }
  }

  public class SelbstAuskunftZeileModel
  {
    public int Id { get; set; }
    public int Status { get; set; }
    public DateTime ErstelltAm { get; set; }
    public string Erfasser { get; set; }
    public string NamePat { get; set; }
    public string VNrPat { get; set; }
    public DateTime GebDatumPat { get; set; }
    public string Geschlecht_Code { get; set; }
    /// <summary>
    /// EprdDisModelServer.SendToReg fills the matching AuftragsNr column with the OrderNr the
    /// register returned.
    /// </summary>
    public string AuftragsNr { get; set; }
  }

  /// <summary>
  /// Zeile der Suche nach internen Artikeln; PrimArtikelIdent = primärer Ident.
  /// </summary>
  public class IntArtikelZeileModel
  {
    public string Id { get; set; }
    public string ArtTypCode { get; set; }
    public string ArtikelTyp { get; set; }
    public string HerstellerCode { get; set; }
    public string Hersteller { get; set; }
    public string Bezeichnung { get; set; }
    /// <summary>
    /// Compare ProductModelServer.Read, which takes the first ident with IsPrim == 1 as the product
    /// number.
    /// </summary>
    public string PrimArtikelIdent { get; set; }
  }
}
