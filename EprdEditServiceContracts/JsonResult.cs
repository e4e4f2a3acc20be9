/*
 * Answer to a command: a status with message and details, plus a Param payload that CommandHelper
 * encrypts with the command's key when it is present.
 */
namespace EprdEditServiceContracts {
  public class JsonResult {
    public JsonResult() {
    }

    public JsonResult(int status, string message, string details) {
      Status = status;
      Message = message;
      Details = details;
    }

    // 0 OK, 1 Warnung, 2 Fehler
    public int Status { get; set; }
    public string Message { get; set; }
    public string Details { get; set; }
    public string Param { get; set; }
  }
}
