/*
 * Plain data contracts for a registry case with its surgeries and their articles, for a
 * revocation, for a self-disclosure, and for the result of an online plausibility check. A case
 * holds its surgeries in Surgeries, and each surgery holds its articles in Articles. These lists
 * start empty, so a new model can be filled without creating them first. No class checks its
 * values: codes such as SexCode or SideCode are plain strings. Each ToInfoString gives a one-line
 * summary built from a few identifying fields.
 */
using System;
using System.Collections.Generic;

namespace EprdEditServiceContracts.CommandModels {
  public class EprdCaseModel {
    public string Id { get; set; }
    public string FkTypist { get; set; }
    /// <summary>
    /// This is a plain int rather than EpsState, so states without an EpsState name, such as 1 for
    /// new, still fit.
    /// </summary>
    public int State { get; set; }
    public DateTime CreationTS { get; set; }
    /// <summary>
    /// These are nullable, unlike CreationTS and EntryDate, so a case can remain unchanged,
    /// unreleased or untransferred.
    /// </summary>
    public DateTime? ChangeTS { get; set; }
    public DateTime? ReleaseTS { get; set; }
    public DateTime? TransferTS { get; set; }
    public DateTime EntryDate { get; set; }
    public string SetId { get; set; }
    public int Version { get; set; }
    public string KISCaseNr { get; set; }
    public string InsuranceInstitutionNr { get; set; }
    public string InsuranceNr { get; set; }
    public DateTime Birthday { get; set; }
    // "1" M, "2" W
    public string SexCode { get; set; }
    public string Title { get; set; }
    public string Name { get; set; }
    public string FirstName { get; set; }
    public string Street { get; set; }
    public string Zip { get; set; }
    public string Town { get; set; }
    // -1 nicht gesetzt, 0 nein, 1 ja
    public int AssentReg { get; set; }
    public int AssentSave { get; set; }
    public int AssentWarn { get; set; }
    public int AssentStat { get; set; }
    public string Info { get; set; }
    public int Valid { get; set; }
    public int ActiveFlag { get; set; }
    public int Transfered { get; set; }
    /// <summary>
    /// Nullable, so a missing height or weight stays distinct from 0.
    /// </summary>
    public int? Height { get; set; }
    public int? Weight { get; set; }
    public List<SurgeryModel> Surgeries { get; set; } = new List<SurgeryModel>();

    public string ToInfoString() {
      // The ?. and ?? 0 give Surgeries=0 when a deserializer has set the list to null. Names,
      // birth date and insurance data stay out of the string.
      return $"Id={Id}, KISCaseNr={KISCaseNr}, State={State}, Surgeries={Surgeries?.Count ?? 0}";
    }
  }

  public class SurgeryModel {
    public string Id { get; set; }
    public string FkCase { get; set; }
    public int Number { get; set; }
    public DateTime SurgeryDate { get; set; }
    public string JointCode { get; set; }
    public string SideCode { get; set; }
    public string SurgeryTypeCode { get; set; }
    public string PreOpCode { get; set; }
    public string ReOpCode { get; set; }
    public int? TwiceTimeChange { get; set; }
    public string SurgeonTitle { get; set; }
    public string SurgeonFirstname { get; set; }
    public string SurgeonName { get; set; }
    /// <summary>
    /// The ASA, quality-implant and EndoCert codes are stored per surgery, in line with the 4.0.1
    /// database script in Resources.
    /// </summary>
    public string AsaCode { get; set; }
    public string QualImpInterventionCode { get; set; }
    public string EndoCertInterventionCode { get; set; }
    public string Comment { get; set; }
    public List<SurgeryArticleModel> Articles { get; set; } = new List<SurgeryArticleModel>();
  }

  public class SurgeryArticleModel {
    public string Id { get; set; }
    public string FkSurgery { get; set; }
    public int PositionNr { get; set; }
    public string ArticleNr { get; set; }
    public string ArticleTypeCode { get; set; }
    public string ProducerCode { get; set; }
    public string Description { get; set; }
    public string Lot { get; set; }
    /// <summary>
    /// decimal, so fractional amounts keep their exact value.
    /// </summary>
    public decimal Amount { get; set; }
    public string UnitCode { get; set; }
    public string SerialNr { get; set; }
  }

  /// <summary>
  /// ResultState is 0 (PlausiCheckResState.InputValid) for valid input and below 0 on error.
  /// Warnings is a list of pairs rather than a dictionary, so one surgery number can carry several
  /// warnings.
  /// </summary>
  public class PlausiCheckResModel {
    // < 0 Fehler, sonst PlausiCheckResState
    public int ResultState { get; set; }
    // Key = OP-Nummer, Value = Warnungstext
    public List<KeyValuePair<string, string>> Warnings { get; set; } = new List<KeyValuePair<string, string>>();
  }

  public class EprdRevocationModel {
    public string Id { get; set; }
    public string FkTypist { get; set; }
    public int State { get; set; }
    public DateTime CreationTS { get; set; }
    public DateTime? ChangeTS { get; set; }
    public DateTime? ReleaseTS { get; set; }
    public DateTime? TransferTS { get; set; }
    public string InsuranceInstitutionNr { get; set; }
    public string InsuranceNr { get; set; }
    public DateTime Birthday { get; set; }
    public string SexCode { get; set; }
    public int AssentReg { get; set; }
    public int AssentSave { get; set; }
    public int AssentWarn { get; set; }
    public int AssentStat { get; set; }

    public string ToInfoString() {
      return $"Id={Id}, InsuranceNr={InsuranceNr}, State={State}";
    }
  }

  /// <summary>
  /// Unlike the case and revocation models, the disclosure's Id is an int.
  /// </summary>
  public class EprdDisclosureModel {
    // vom Server vergeben, 0 = neu
    public int Id { get; set; }
    public string FkTypist { get; set; }
    public int State { get; set; }
    public DateTime CreationTS { get; set; }
    public DateTime? ChangeTS { get; set; }
    public DateTime? ReleaseTS { get; set; }
    public DateTime? TransferTS { get; set; }
    // mehrzeilige Adresse
    public string NamePat { get; set; }
    public string InsuranceNr { get; set; }
    public DateTime Birthday { get; set; }
    public string SexCode { get; set; }
    public string RequestNr { get; set; }

    public string ToInfoString() {
      return $"Id={Id}, InsuranceNr={InsuranceNr}, RequestNr={RequestNr}, State={State}";
    }
  }
}
