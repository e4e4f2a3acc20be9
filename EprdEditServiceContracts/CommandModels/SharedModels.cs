using System;
using System.Collections.Generic;

namespace EprdEditServiceContracts.CommandModels {
  // Schlüsseltabelle -> Code -> Bezeichnung
  public class KeyListModel : Dictionary<string, Dictionary<string, string>> {
    public string KeyNameFilter { get; set; }

    public string ToInfoString() {
      // Count counts key tables, not codes: two tables of five codes each give Keys=2.
      return $"KeyNameFilter={KeyNameFilter}, Keys={Count}";
    }
  }

  /// <summary>
  /// TypistModelServer builds on this class. Its Read replaces RoleCodes, and its Create and Update
  /// copy every property into the database model.
  /// </summary>
  public class TypistModel {
    public string Id { get; set; }
    public string Name { get; set; }
    public string User { get; set; }
    // gesalzener Hash
    public string Password { get; set; }
    public int Locked { get; set; }
    // Rollen-Code -> Rollenname
    public Dictionary<string, string> RoleCodes { get; set; } = new Dictionary<string, string>();

    public string ToInfoString() {
      // Password and roles are left out of the summary.
      return $"Id={Id}, User={User}, Name={Name}, Locked={Locked}";
    }
  }

  public class SurgeonModel {
    public string Id { get; set; }
    public string Title { get; set; }
    public string Name { get; set; }
    public string Firstname { get; set; }

    public string ToInfoString() {
      // Without a title, the text after "Name=" starts with a space.
      return $"Id={Id}, Name={Title} {Firstname} {Name}";
    }
  }

  public class MandantModel {
    public string Id { get; set; }
    public string MandantNr { get; set; }
    public string MandantName { get; set; }
    public string LicenceKey { get; set; }
    public string IkNr { get; set; }
    public int BsNr { get; set; }
    public string Standort { get; set; }

    public string ToInfoString() {
      return $"Id={Id}, MandantNr={MandantNr}, MandantName={MandantName}, IkNr={IkNr}";
    }
  }

  public class ProductModel {
    public string Id { get; set; }
    public string ProductNumber { get; set; }
    public string ProductName { get; set; }
    public string ProducerCode { get; set; }
    public string Producer { get; set; }
    public string ProductTypeCode { get; set; }
    public string ProductType { get; set; }
    public List<ProductIdentModel> Idents { get; set; } = new List<ProductIdentModel>();

    public string ToInfoString() {
      // The ?? 0 makes a null Idents list count as 0.
      return $"Id={Id}, ProductNumber={ProductNumber}, ProductName={ProductName}, ProducerCode={ProducerCode}, Idents={Idents?.Count ?? 0}";
    }
  }

  public class ProductIdentModel {
    public string Ident { get; set; }
    // 1 = primärer Ident
    public int IsPrimary { get; set; }
  }

  public class ProductSearchResModel {
    public string RefNumber { get; set; }
    public string Lot { get; set; }
    public string SerialNumber { get; set; }
    public int FoundProducts { get; set; }
    public List<ProductModel> Products { get; set; } = new List<ProductModel>();
  }

  public class SearchProductModel {
    public string SearchText { get; set; }
    public bool OnlyExternal { get; set; }

    public string ToInfoString() {
      return $"SearchText={SearchText}, OnlyExternal={OnlyExternal}";
    }
  }

  public class SearchIntProductModel {
    public List<string> Idents { get; set; } = new List<string>();
    // null = jeder Hersteller
    public string ProducerCode { get; set; }

    public string ToInfoString() {
      // With Idents A and B and no producer, this gives "Idents=A,B, ProducerCode=". A null list
      // prints as empty.
      return $"Idents={string.Join(",", Idents ?? new List<string>())}, ProducerCode={ProducerCode}";
    }
  }

  public class LoginModel {
    public string UserName { get; set; }
    // Klartext
    public string Password { get; set; }

    // ohne Passwort
    public string ToInfoString() {
      return $"UserName={UserName}";
    }
  }

  public class LoginResultModel {
    public string UserId { get; set; }
    public string UserName { get; set; }
    public string DisplayName { get; set; }
    public DateTime LoginTime { get; set; }
    /// <summary>
    /// Maps role code to role name, the same shape as TypistModel.RoleCodes.
    /// </summary>
    public Dictionary<string, string> Roles { get; set; } = new Dictionary<string, string>();
  }

  public class InfoModel {
    public string DbVersion { get; set; }
    public string ServiceVersion { get; set; }
    public string ErrorMessage { get; set; }
  }

  public class ParamTestModel {
    public int IntValue { get; set; }
    public double DoubleValue { get; set; }
    public DateTime DateTimeValue { get; set; }
    /// <summary>
    /// Unlike the list properties in this file, DictionaryValue starts as null.
    /// </summary>
    public Dictionary<string, string> DictionaryValue { get; set; }
  }

  public class KeyModel {
    public string Id { get; set; }
    public string Name { get; set; }
    public List<KeyValueModel> KeyValues { get; set; } = new List<KeyValueModel>();
  }

  public class KeyValueModel {
    public string Id { get; set; }
    public string FkKey { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }
  }
}
