namespace EprdEditServiceContracts.SelectionModels {
  // Der Namespace wird importiert (BraladorDisclosuresVM.cs), hat aber keine Typen;
  // ein Namespace ohne Typ existiert in C# nicht.
  internal static class NamespaceMarker {
  }
}
