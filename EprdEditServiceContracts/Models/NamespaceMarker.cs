namespace EprdEditServiceContracts.Models {
  // Der Namespace wird importiert (EprdEditService.cs), hat aber keine Typen;
  // ein Namespace ohne Typ existiert in C# nicht.
  internal static class NamespaceMarker {
  }
}
