/*
 * Filter list for the article search: three text fields for article number, name and producer, in
 * that order.
 */
using EprdEditServiceContracts.CommandModels;

namespace EprdEditServiceContracts.SearchFieldLists {
  // Filterfelder der Artikelsuche
  public class ArticleSearchFilterFields : SearchFilterModel {
    public ArticleSearchFilterFields() {
      Add("optArticleNr", SearchFilterType.String, "Artikel Nummer");
      Add("optArticleName", SearchFilterType.String, "Artikel Bezeichnung");
      Add("optProducer", SearchFilterType.String, "Artikel Hersteller");
    }
  }
}
