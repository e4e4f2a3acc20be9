/*
 * Contracts for the list searches: a request, a generic result, one row class per searchable list,
 * and the filter-field lists those searches offer. SearchModel holds up to three field/value
 * pairs, a page size and a 1-based page number. SearchResultModel<T> returns a match count next to
 * the rows. SearchFilterModel is a list of field descriptions, each made of a key such as
 * optPatName, a value kind and a display text. The classes in SearchFieldLists fill this list in
 * their constructors.
 */
using System;
using System.Collections.Generic;

namespace EprdEditServiceContracts.CommandModels {
  public class SearchFilterFieldModel {
    /// <summary>
    /// There is no parameterless constructor and no checks: name, kind and text are stored as
    /// given, null included.
    /// </summary>
    public SearchFilterFieldModel(string filterName, SearchFilterType filterType, string displayText) {
      FilterName = filterName;
      FilterType = filterType;
      DisplayText = displayText;
    }

    public string FilterName { get; set; }
    public SearchFilterType FilterType { get; set; }
    public string DisplayText { get; set; }
  }

  // Basis der Filterfeld-Listen (SearchFieldLists)
  public class SearchFilterModel : List<SearchFilterFieldModel> {
    /// <summary>
    /// Protected, so only the field-list subclasses use this three-argument form. List&lt;T&gt;.Add
    /// stays public, and nothing stops a key from being added twice.
    /// </summary>
    protected void Add(string filterName, SearchFilterType filterType, string displayText) {
      Add(new SearchFilterFieldModel(filterName, filterType, displayText));
    }
  }

  public class SearchModel {
    public string SearchField1 { get; set; }
    public string SearchValue1 { get; set; }
    public string SearchField2 { get; set; }
    public string SearchValue2 { get; set; }
    public string SearchField3 { get; set; }
    public string SearchValue3 { get; set; }
    public int MaxRowsPerPage { get; set; }
    // 1-basiert
    public int SelectPage { get; set; }

    public string ToInfoString() {
      // Unset pairs show as empty text. With only field 1 set, page 1 at 20 rows gives
      // "optPatVersNr=A123; =; =; Seite 1 à 20".
      return $"{SearchField1}={SearchValue1}; {SearchField2}={SearchValue2}; {SearchField3}={SearchValue3}; Seite {SelectPage} à {MaxRowsPerPage}";
    }
  }

  public class SearchResultModel<T> {
    /// <summary>
    /// This count is kept apart from Rows, so it can report more matches than the rows returned for
    /// one page.
    /// </summary>
    public int FilteredRowsCount { get; set; }
    public List<T> Rows { get; set; } = new List<T>();
  }

  public class SearchCaseRowModel {
    public string Id { get; set; }
    public int StateKey { get; set; }
    public DateTime CreationTS { get; set; }
    public string Typist { get; set; }
    public string ClinicCaseId { get; set; }
    public DateTime EntryDate { get; set; }
    public DateTime? SurgeryDate { get; set; }
    public int AgeOnEntry { get; set; }
    public string PatName { get; set; }
    public DateTime BirthdayPat { get; set; }
    public string InsuranceInstitutionNr { get; set; }
    public string InsuranceNr { get; set; }
    public string SexKey { get; set; }
    public int AssentReg { get; set; }
    public int AssentSave { get; set; }
    public int AssentWarn { get; set; }
    public int AssentStat { get; set; }
    public int Transfered { get; set; }
  }

  public class SearchIntArticleRowModel {
    public string Id { get; set; }
    public string ArticleTypeCode { get; set; }
    public string ArticleType { get; set; }
    public string ProducerCode { get; set; }
    public string Producer { get; set; }
    public string Description { get; set; }
    public string PrimArticleNr { get; set; }
  }

  public class SearchUserRowModel {
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string UserName { get; set; }
    public int Locked { get; set; }
  }

  public class SearchSurgeonRowModel {
    public string Id { get; set; }
    /// <summary>
    /// The property names here are German, while SurgeonModel uses Title, Firstname and Name.
    /// </summary>
    public string Titel { get; set; }
    public string Vorname { get; set; }
    public string Nachname { get; set; }
  }

  public class SearchRevocationRowModel {
    public string Id { get; set; }
    public int StateKey { get; set; }
    public DateTime CreationTS { get; set; }
    public string Typist { get; set; }
    public string InsuranceInstitutionNr { get; set; }
    public string InsuranceNr { get; set; }
    public DateTime BirthdayPat { get; set; }
    public string SexKey { get; set; }
    public int AssentReg { get; set; }
    public int AssentSave { get; set; }
    public int AssentWarn { get; set; }
    public int AssentStat { get; set; }
  }

  public class SearchDisclosureRowModel {
    /// <summary>
    /// Id is an int here, as in EprdDisclosureModel, while the other row classes use strings.
    /// </summary>
    public int Id { get; set; }
    public int StateKey { get; set; }
    public DateTime CreationTS { get; set; }
    public string Typist { get; set; }
    public string NamePat { get; set; }
    public string InsuranceNr { get; set; }
    public DateTime BirthdayPat { get; set; }
    public string SexKey { get; set; }
    public string RequestNr { get; set; }
  }
}
