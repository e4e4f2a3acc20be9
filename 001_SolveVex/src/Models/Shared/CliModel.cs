/*
 * Reads start parameters from the first command-line argument into one shared object, then checks
 * them. InitFromCliArgs fills the string properties from name=value pairs. Validate must run after
 * it: it checks each filled value against a format or length rule and sets any failing value to
 * null. It also collects one German message per failing parameter into LastError and sets
 * HasParamError. Parameters that were never supplied stay null and are not reported.
 */
using System;
using System.Linq;
using System.Text;
using xprocs;

namespace SolveVex.Models.Shared {
    /// <summary>
    /// All parameter values are kept as raw strings; numeric and date checks happen only in
    /// Validate, which also trims the decimals off height and weight.
    /// </summary>
    public class CliModel {
        /// <summary>
        /// Singleton
        /// </summary>
        private static CliModel _instance;
        /// <summary>
        /// Created lazily on first access, so every reader shares the values set by InitFromCliArgs
        /// and the results of Validate.
        /// </summary>
        public static CliModel Instance {
            get {
                if (_instance == null) {
                    _instance = new CliModel();
                }
                return _instance;
            }
        }

        private CliModel() {
            // Starts as an empty string rather than null. Validate later replaces it with the
            // collected messages, which may also be empty.
            LastError = "";
        }

        // Properties
        public string Benutzer { get; set; }

        public string Pwd { get; set; }

        public string AufnDatum { get; set; }

        public string KhIntKennz { get; set; }

        public string KkPat { get; set; }

        public string VNrPat { get; set; }

        public string KoerperGroesse { get; set; }

        public string KoerperGewicht { get; set; }

        public string GebDatumPat { get; set; }

        public string Geschlecht { get; set; }

        public string EwReg { get; set; }

        public string EwSpei { get; set; }

        public string EwFrueh { get; set; }

        public string EwKhAw { get; set; }

        public string Titel { get; set; }

        public string Vorname { get; set; }

        public string Nachname { get; set; }

        public string Strasse { get; set; }

        public string Plz { get; set; }

        public string Ort { get; set; }

        public string LastError { get; private set; }

        public bool HasParamError { get; set; }

        public bool IsHandled { get; set; }

        // Methods
        public void InitFromCliArgs(string[] args) {
            if (args.Any()) {
                string[] splittedArgs = args[0].Replace("&&", "&").Split('&');
                foreach (string param in splittedArgs) {
                    string[] valList = param.Split('=');
                    // A pair needs exactly one '='. A value that contains '=' is skipped, not cut.
                    if (valList.Count() == 2) {
                        // Names are matched case-insensitively, while the values keep their case.
                        switch (valList[0].ToLower()) {
                            case "benutzer":
                                Benutzer = valList[1];
                                break;
                            case "pwd":
                                Pwd = valList[1];
                                break;
                            case "khintkennz":
                                KhIntKennz = valList[1];
                                break;
                            case "aufndatum":
                                AufnDatum = valList[1];
                                break;
                            case "kkpat":
                                KkPat = valList[1];
                                break;
                            case "vnrpat":
                                VNrPat = valList[1];
                                break;
                            case "gebdatumpat":
                                GebDatumPat = valList[1];
                                break;
                            case "geschlecht":
                                Geschlecht = valList[1];
                                break;
                            case "koerpergewicht":
                                KoerperGewicht = valList[1];
                                break;
                            case "koerpergroesse":
                                KoerperGroesse = valList[1];
                                break;
                            case "ewreg":
                                EwReg = valList[1];
                                break;
                            case "ewspei":
                                EwSpei = valList[1];
                                break;
                            case "ewfrueh":
                                EwFrueh = valList[1];
                                break;
                            case "ewkhaw":
                                EwKhAw = valList[1];
                                break;
                            case "titel":
                                // Only the name and address fields have surrounding double quotes
                                // removed. Values that still contain spaces after the quotes are
                                // stripped must have arrived inside args[0].
                                Titel = valList[1].Trim('"');
                                break;
                            case "vorname":
                                Vorname = valList[1].Trim('"');
                                break;
                            case "nachname":
                                Nachname = valList[1].Trim('"');
                                break;
                            case "strasse":
                                Strasse = valList[1].Trim('"');
                                break;
                            case "plz":
                                Plz = valList[1].Trim('"');
                                break;
                            case "ort":
                                Ort = valList[1].Trim('"');
                                break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Each check runs only when its value is non-empty, and a failing value is set to null so
        /// it cannot be used later. All failures are gathered instead of stopping at the first one.
        /// The method returns true only when no message was written, and HasParamError is always
        /// the opposite of that result.
        /// </summary>
        public bool Validate() {
            string errMsgTpl = "Unzulässige Angabe für den Startparameter '{0}'.";
            StringBuilder errMsgs = new StringBuilder();
            // Cleared first so a failed earlier run does not leave stale text while this run is in
            // progress.
            LastError = null;
            if (!string.IsNullOrEmpty(AufnDatum)) {
                // The date is checked by the xprocs IsValidDateString extension with the
                // day.month.year pattern dd.MM.yyyy, for example "05.03.2021".
                if(!AufnDatum.IsValidDateString("dd.MM.yyyy")) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "aufndatum"));
                    AufnDatum = null;
                }
            }
            if (!string.IsNullOrEmpty(KhIntKennz)) {
                if (KhIntKennz.Length > 20) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "khintkennz"));
                    KhIntKennz = null;
                }
            }
            if (!string.IsNullOrEmpty(KkPat)) {
                // The allowed length is 5 to 10 characters, inclusive at both ends.
                if (KkPat.Length < 5 || KkPat.Length > 10) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "kkpat"));
                    KkPat = null;
                }
            }
            if (!string.IsNullOrEmpty(VNrPat)) {
                if (VNrPat.Length < 5 || VNrPat.Length > 15) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "vnrpat"));
                    VNrPat = null;
                }
            }
            if (!string.IsNullOrEmpty(KoerperGroesse)) {
                // The value is cut at the first comma and then at the first dot, so "175,5" and
                // "175.9" both become "175"; it is cut, not rounded. A value like ",5" becomes
                // empty and then skips the next check without an error.
                if (KoerperGroesse.Contains(",")) {
                    KoerperGroesse = KoerperGroesse.Split(',')[0];
                }
                if (KoerperGroesse.Contains(".")) {
                    KoerperGroesse = KoerperGroesse.Split('.')[0];
                }
            }
            if (!string.IsNullOrEmpty(KoerperGroesse)) {
                // After the decimals are cut, at most three characters are allowed, and the rest
                // must pass the xprocs IsNumeric extension; "1800" fails on length alone.
                if(KoerperGroesse.Length > 3 || !KoerperGroesse.IsNumeric()) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "koerpergroesse"));
                    KoerperGroesse = null;
                }
            }
            if (!string.IsNullOrEmpty(KoerperGewicht)) {
                if (KoerperGewicht.Contains(",")) {
                    KoerperGewicht = KoerperGewicht.Split(',')[0];
                }
                if (KoerperGewicht.Contains(".")) {
                    KoerperGewicht = KoerperGewicht.Split('.')[0];
                }
            }
            // Weight follows the same cut-then-check rules as height.
            if (!string.IsNullOrEmpty(KoerperGewicht)) {
                if (KoerperGewicht.Length > 3 || !KoerperGewicht.IsNumeric()) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "koerpergewicht"));
                    KoerperGewicht = null;
                }
            }
            if (!string.IsNullOrEmpty(GebDatumPat)) {
                if(!GebDatumPat.IsValidDateString("dd.MM.yyyy")) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "gebdatumpat"));
                    GebDatumPat = null;
                }
            }
            if (!string.IsNullOrEmpty(Geschlecht)) {
                // Only a single 'm' or 'w' passes, in either case, because the value is lowercased
                // before it is looked up in "mw". The length test stops a substring such as "mw"
                // from matching.
                if (Geschlecht.Length != 1 || "mw".IndexOf(Geschlecht.ToLower(), StringComparison.Ordinal) < 0) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "geschlecht"));
                    Geschlecht = null;
                }
            }
            if (!string.IsNullOrEmpty(EwReg)) {
                // Only "0" or "1" passes; the length check keeps "01" itself from being accepted
                // as a substring.
                if (EwReg.Length != 1 || "01".IndexOf(EwReg.ToLower(), StringComparison.Ordinal) < 0) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "ewreg"));
                    EwReg = null;
                }
            }
            if (!string.IsNullOrEmpty(EwSpei)) {
                if (EwSpei.Length != 1 || "01".IndexOf(EwSpei.ToLower(), StringComparison.Ordinal) < 0) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "ewspei"));
                    EwSpei = null;
                }
            }
            if (!string.IsNullOrEmpty(EwFrueh)) {
                if (EwFrueh.Length != 1 || "01".IndexOf(EwFrueh.ToLower(), StringComparison.Ordinal) < 0) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "ewfrueh"));
                    EwFrueh = null;
                }
            }
            if (!string.IsNullOrEmpty(EwKhAw)) {
                if (EwKhAw.Length != 1 || "01".IndexOf(EwKhAw.ToLower(), StringComparison.Ordinal) < 0) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "ewkhaw"));
                    EwKhAw = null;
                }
            }
            // User name and password share a limit of at most 20 characters.
            if (!string.IsNullOrEmpty(Benutzer)) {
                if (Benutzer.Length > 20) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "benutzer"));
                    Benutzer = null;
                }
            }
            if (!string.IsNullOrEmpty(Pwd)) {
                if (Pwd.Length > 20) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "pwd"));
                    Pwd = null;
                }
            }
            // Text fields have only an upper length limit here: title and first name 100, surname,
            // street and city 150, postcode 10.
            if (!string.IsNullOrEmpty(Titel)) {
                if (Titel.Length > 100) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "titel"));
                    Titel = null;
                }
            }
            if (!string.IsNullOrEmpty(Vorname)) {
                if (Vorname.Length > 100) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "vorname"));
                    Vorname = null;
                }
            }
            if (!string.IsNullOrEmpty(Nachname)) {
                if (Nachname.Length > 150) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "nachname"));
                    Nachname = null;
                }
            }
            if (!string.IsNullOrEmpty(Strasse)) {
                if (Strasse.Length > 150) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "strasse"));
                    Strasse = null;
                }
            }
            if (!string.IsNullOrEmpty(Plz)) {
                if (Plz.Length > 10) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "plz"));
                    Plz = null;
                }
            }
            if (!string.IsNullOrEmpty(Ort)) {
                if (Ort.Length > 150) {
                    errMsgs.AppendLine(string.Format(errMsgTpl, "ort"));
                    Ort = null;
                }
            }
            // Set to the collected messages, one line per failing parameter, or to an empty string
            // when all values pass.
            LastError = errMsgs.ToString();
            HasParamError = errMsgs.Length > 0;
            return errMsgs.Length == 0;
        }
        
    }
}
