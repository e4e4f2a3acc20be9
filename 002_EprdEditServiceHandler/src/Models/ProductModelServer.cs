/*
 * Server side of an internal article with its list of idents. Read fills name, producer, type and
 * idents from the repository; Create and Update write them back through ToDb; Delete removes by
 * Id. Each call runs in its own transaction through ModelServerHelper.Run, and errors become -1
 * through Fail.
 */
using System;
using System.Linq;
using EprdEditDBRepository.Models;
using EprdEditServiceContracts.CommandModels;
using xprocs;

namespace EprdEditServiceHandler.Models
{
  /// <summary>
  /// Interner Artikel mit seinen Idents (der erste mit IsPrimary = 1 ist die Artikelnummer).
  /// </summary>
  public class ProductModelServer : ProductModel
  {
    public string LastErrorMessage { get; set; }
    public string LastErrorMessageDetails { get; set; }

    public int Read() {
      try {
        var a = ModelServerHelper.Run(db => db.GetIntArtikelFuerId(Id));
        // Cleared before the null check, so a miss also leaves an empty ident list.
        Idents.Clear();
        if (a == null) {
          // On a miss the descriptive fields are reset to null while Id keeps the requested value.
          ProductNumber = ProductName = ProducerCode = Producer = ProductTypeCode = ProductType = null;
          return 0;
        }
        ProductName = a.Bezeichnung;
        ProducerCode = a.Hersteller_Code;
        Producer = a.Hersteller;
        ProductTypeCode = a.ArtikelTyp_Code;
        ProductType = a.ArtikelTyp;
        foreach (var ident in a.Idents) {
          Idents.Add(new ProductIdentModel {Ident = ident.Ident, IsPrimary = ident.IsPrim});
        }
        // The first ident with IsPrim == 1 becomes ProductNumber, and none gives null. For
        // example, idents A(0), B(1), C(1) give "B".
        ProductNumber = a.Idents.FirstOrDefault(i => i.IsPrim == 1)?.Ident;
        return 1;
      }
      catch (Exception ex) {
        return Fail("Fehler beim Lesen des internen Artikels.", ex);
      }
    }

    public int Create() {
      try {
        // Create, Update and Delete pass the repository's result through unchanged.
        return ModelServerHelper.Run(db => db.InsertIntArtikel(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Anlegen des internen Artikels.", ex);
      }
    }

    public int Update() {
      try {
        return ModelServerHelper.Run(db => db.UpdateIntArtikel(ToDb()));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Ändern des internen Artikels.", ex);
      }
    }

    public int Delete() {
      try {
        return ModelServerHelper.Run(db => db.DeleteIntArtikel(Id));
      }
      catch (Exception ex) {
        return Fail("Fehler beim Löschen des internen Artikels.", ex);
      }
    }

    private IntArtikelModel ToDb() {
      // Only codes, description and idents are written. ProductNumber and the producer and type
      // names are not, so the primary flag on Idents alone decides the product number.
      var a = new IntArtikelModel {
        Id = Id, ArtikelTyp_Code = ProductTypeCode, Hersteller_Code = ProducerCode, Bezeichnung = ProductName
      };
      foreach (var ident in Idents) {
        a.Idents.Add(new IntArtikelIdentModel {Ident = ident.Ident, IsPrim = ident.IsPrimary});
      }
      return a;
    }

    private int Fail(string msg, Exception ex) {
      LastErrorMessage = msg;
      LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
      return -1;
    }
  }
}
