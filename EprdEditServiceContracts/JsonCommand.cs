/*
 * Command envelope: the constructor sets name and version, and CommandHelper fills Key and Param
 * with the AES key and the encrypted parameter.
 */
namespace EprdEditServiceContracts {
  public class JsonCommand {
    // Json.NET nutzt diesen Konstruktor (Parameternamen = Eigenschaftsnamen).
    public JsonCommand(string commandName, int version) {
      CommandName = commandName;
      Version = version;
    }

    public string CommandName { get; set; }
    public int Version { get; set; }
    public string Key { get; set; }
    public string Param { get; set; }
  }
}
