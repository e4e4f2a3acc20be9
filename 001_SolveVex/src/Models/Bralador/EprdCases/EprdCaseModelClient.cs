/*
 * Wraps named commands for the remote edit service around the case data inherited from
 * EprdCaseModel. Each service method puts either the whole case, its Id or a case number into a
 * JsonCommand as JSON and sends it through EprdEditServiceHelper.ExecuteCommand, which opens a
 * fresh channel for every call. Each returns 0 for success and -1 for failure, or a result model
 * in the case of the plausibility check. A non-zero service status and any caught exception both
 * leave text in LastErrorMessage and LastErrorMessageDetails for the caller to show.
 * ConvertToPrintXml sends no command: it turns the case already loaded in memory, plus lookups on
 * MainModel.Instance, into a flat XML layout for printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EPRDCommon.WPF.Interfaces;
using SolveVex.Helper;
using EprdEditServiceContracts;
using SolveVex.Properties;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using xprocs;

namespace SolveVex.Models.Bralador.EprdCases
{
	/// <summary>
	/// The only state of its own is the pair of error texts. No method clears them, so after a
	/// later successful call they still hold the text of the last failure.
	/// </summary>
	public class EprdCaseModelClient : EprdCaseModel, ICrud
    {
        /// <summary>
        /// Holds the service's Message after a non-zero status, or a fixed resource text naming the
        /// operation after a caught exception.
        /// </summary>
        public string LastErrorMessage { get; set; }
        /// <summary>
        /// Holds the service's Details, or the exception text built by
        /// AppFunctions.GetExceptionText.
        /// </summary>
        public string LastErrorMessageDetails { get; set; }

        /// <summary>
        /// Sends the whole case, serialized with Json.NET, as the insert command. The reply's Param
        /// is not read here, so nothing from the service is copied back into this object.
        /// </summary>
        public int Create()
        {
            try
            {
                // The second constructor argument is 1 for every command in this class.
                var cmd = new JsonCommand("INSERT_EPRD_CASE", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                };
                // ExecuteCommand rethrows transport and deserialization errors after aborting its
                // channel, so those errors end in the catch below instead of reaching the caller.
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                // Any non-zero status counts as a failure. The service's own texts are kept and
                // the method returns -1 without throwing.
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions are also turned into -1, so a caller only has to test the return
                // value and then read the two error properties.
                LastErrorMessage = Resources.ErrMsg_SaveNewCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Loads the case whose Id is already set. Only the Id goes to the service, and the JSON in
        /// the reply is written over this same instance.
        /// </summary>
        public int Read()
        {
            try
            {
                var cmd = new JsonCommand("GET_EPRD_CASE", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                // The reply's Param carries the case as JSON when the status is 0.
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                // PopulateObject sets every property present in the returned JSON onto this
                // object. Properties the JSON leaves out keep their current values. On a non-zero
                // status the method returns before this line, so nothing is overwritten.
                JsonConvert.PopulateObject(res.Param, this);
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_GetDisclosure;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Works like Read, but looks the case up by the given case number string instead of by Id.
        /// On success this object's fields come from the reply.
        /// </summary>
        public int ReadForKisCaseNr(string kisCaseNr)
        {
            try
            {
                // The number is serialized as a JSON string, so a null argument goes out as the
                // JSON literal null.
                var cmd = new JsonCommand("GET_EPRD_CASE_FOR_KIS_CASE_NR", 1)
                {
                    Param = JsonConvert.SerializeObject(kisCaseNr)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                JsonConvert.PopulateObject(res.Param, this);
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_GetDisclosure;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Sends the whole current state of the case as the update command and reads nothing back
        /// from the reply.
        /// </summary>
        public int Update()
        {
            try
            {
                // The time is stamped with the local clock before serializing, so the sent JSON
                // carries it. The new value stays on this object even when the call then fails.
                ChangeTS = DateTime.Now;
                var cmd = new JsonCommand("UPDATE_EPRD_CASE", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_UpdateCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Delete, Lock, SendToReg and Reverse send only the Id. They differ only in the command
        /// name and in the error text used for exceptions, and none of them changes this object.
        /// </summary>
        public int Delete()
        {
            try
            {
                var cmd = new JsonCommand("DELETE_EPRD_CASE", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_DeleteCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Reports only whether the service accepted the lock command; no lock data is read back.
        /// </summary>
        public int Lock()
        {
            try
            {
                var cmd = new JsonCommand("LOCK_EPRD_CASE", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_LockCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Nothing on this object is updated after sending, so showing the new state of the case
        /// takes a later Read.
        /// </summary>
        public int SendToReg()
        {
            try
            {
                var cmd = new JsonCommand("SEND_EPRD_CASE", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_SendCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Unlike the other state commands, this one sends the whole case. Whatever state fields
        /// the caller has set on this object travel with the command.
        /// </summary>
        public int ChangeState()
        {
            try
            {
                var cmd = new JsonCommand("CHANGE_EPRD_CASE_STATE", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_ChangeCaseState;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Sends the Id with the reverse command and, like Delete, reads nothing back.
        /// </summary>
        public int Reverse()
        {
            try
            {
                var cmd = new JsonCommand("REVERSE_EPRD_CASE", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_ReversCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Returns a result model instead of a status code. On success the model is deserialized
        /// from the reply's Param. On either kind of failure a new model with ResultState -1 is
        /// returned, so callers test ResultState first and then read the error texts.
        /// </summary>
        public PlausiCheckResModel DoPlausiCheck()
        {
            try
            {
                var cmd = new JsonCommand("DO_EPRD_PLAUSICHECK", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return new PlausiCheckResModel { ResultState = -1 };
                }
                // If Param is the JSON literal null, DeserializeObject returns null rather than a
                // model.
                return JsonConvert.DeserializeObject<PlausiCheckResModel>(res.Param);
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_ReversCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return new PlausiCheckResModel {ResultState = -1};
            }
        }

        /// <summary>
        /// Fills the list the caller passes in, because the return value carries only the status.
        /// The command goes out with an empty Param.
        /// </summary>
        public int GetCasesForTransfer(List<string> caseList)
        {
            try
            {
                var cmd = new JsonCommand("GET_EPRD_CASES_FOR_TRANSFER", 1)
                {
                    Param = ""
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                // PopulateObject on a list appends the returned entries after any the list already
                // holds. On a non-zero status the method returns before this line, so the list is
                // left untouched.
                JsonConvert.PopulateObject(res.Param, caseList);
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_GetCasesForTransfer;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Builds the print layout from data already loaded in this object. The result is a root
        /// fall element holding one basisdaten element, then, for each surgery, an operation
        /// element followed by its opartikel elements, all as direct children of fall.
        /// </summary>
        public string ConvertToPrintXml()
        {
            var printXmlDoc = new System.Xml.XmlDocument();
            try
            {
                // Setting InnerXml parses this literal and gives the document its declaration and
                // an empty fall root to add children to.
                printXmlDoc.InnerXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><fall></fall>";
                var fallNode = printXmlDoc.DocumentElement;

                var basisdatenNode = XmlFunctions.AddChildElement(fallNode, "basisdaten");
                var elementName = "erstelltam";
                var node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                // Dates are written day first with dots; for example, 5 March 2021 becomes
                // 05.03.2021.
                node.InnerText = CreationTS.ToString("dd.MM.yyyy");
                // Typists are matched on Id. With no match the username element is still added but
                // stays empty, and with several matches the first one is used.
                var typists = MainModel.Instance.Typists.Where(x => x.Id == FkTypist).ToArray();
                elementName = "username";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                if (typists.Any())
                {
                    node.InnerText = typists.First().Name;
                }
                elementName = "khintkennz";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = KISCaseNr;
                elementName = "aufndatum";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = EntryDate.ToString("dd.MM.yyyy");
                elementName = "kkpat";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = InsuranceInstitutionNr;
                elementName = "vnrpat";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = InsuranceNr;
                elementName = "gebdatumpat";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = Birthday.ToString("dd.MM.yyyy");
                elementName = "geschlecht";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                // Codes are printed as descriptions from GetKeyDescription, looked up under the
                // category name given as the first argument.
                node.InnerText = MainModel.Instance.GetKeyDescription("Geschlecht", SexCode, false);
                elementName = "ewreg";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                // Each consent flag prints Ja only when it equals 1. Zero or any other value
                // prints Nein.
                node.InnerText = AssentReg == 1 ? "Ja" : "Nein";
                elementName = "ewspei";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = AssentSave == 1 ? "Ja" : "Nein";
                elementName = "ewfrueh";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = AssentWarn == 1 ? "Ja" : "Nein";
                elementName = "ewkhaw";
                node = XmlFunctions.AddChildElement(basisdatenNode, elementName);
                node.InnerText = AssentStat == 1 ? "Ja" : "Nein";

                // Elements are added even when their value is empty, so every operation and every
                // article entry has the same children in the same order.
                foreach (var surgery in Surgeries)
                {
                    var operationNode = XmlFunctions.AddChildElement(fallNode, "operation");
                    elementName = "lfdnr";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    node.InnerText = surgery.Number.ToString();
                    elementName = "opdatum";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    node.InnerText = surgery.SurgeryDate.ToString("dd.MM.yyyy");
                    elementName = "gelenk";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    node.InnerText = MainModel.Instance.GetKeyDescription("Gelenk", surgery.JointCode, false);
                    elementName = "seite";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    node.InnerText = MainModel.Instance.GetKeyDescription("Seite", surgery.SideCode, false);
                    elementName = "arteingriff";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    node.InnerText = MainModel.Instance.GetKeyDescription("EingriffArt", surgery.SurgeryTypeCode, false);
                    elementName = "vorop";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    // The lookup category for the pre-op code depends on the joint. JointCode "1"
                    // uses VorOPHuefte and "2" uses VorOPKnie. For any other joint code the
                    // keyword stays empty, and that empty category is passed to the lookup.
                    var keyWord = "";
                    // With no pre-op code the vorop element stays empty and no lookup is made.
                    if (!string.IsNullOrEmpty(surgery.PreOpCode))
                    {
                        switch (surgery.JointCode)
                        {
                            case "1":
                                keyWord = "VorOPHuefte";
                                break;
                            case "2":
                                keyWord = "VorOPKnie";
                                break;
                        }
                        node.InnerText = MainModel.Instance.GetKeyDescription(keyWord, surgery.PreOpCode, false);
                    }
                    elementName = "reopgrund";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    // Resetting the keyword stops the pre-op category from carrying over when the
                    // joint code matches none of the cases below.
                    keyWord = "";
                    // Re-op reasons add a third mapping: JointCode "3" uses ReoperationsgrundTF.
                    if (!string.IsNullOrEmpty(surgery.ReOpCode))
                    {
                        switch (surgery.JointCode)
                        {
                            case "1":
                                keyWord = "WechselgrundHuefte";
                                break;
                            case "2":
                                keyWord = "WechselgrundKnie";
                                break;
                            case "3":
                                keyWord = "ReoperationsgrundTF";
                                break;
                        }
                        node.InnerText = MainModel.Instance.GetKeyDescription(keyWord, surgery.ReOpCode, false);
                    }
                    elementName = "zweizeitwechsel";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    // When the value is null the element stays empty. Otherwise the value is
                    // turned into text with ToString before the lookup.
                    if (surgery.TwiceTimeChange != null)
                    {
                        node.InnerText = MainModel.Instance.GetKeyDescription("Zweizeitwechsel",
                            surgery.TwiceTimeChange.ToString(), false);
                    }
                    elementName = "asa";
                    node = XmlFunctions.AddChildElement(operationNode, elementName);
                    node.InnerText = MainModel.Instance.GetKeyDescription("ASA", surgery.AsaCode, false);

                    // Article entries are not nested in their operation. They are placed under
                    // fall and tied back to it by lfdnr_operation, which holds the surgery Number.
                    // For example, surgery 2 with three articles yields three opartikel entries
                    // whose lfdnr_operation is 2, each with its own lfdnr from PositionNr.
                    if (surgery.Articles.Any())
                    {
                        foreach (var article in surgery.Articles)
                        {
                            var artikelNode = XmlFunctions.AddChildElement(fallNode, "opartikel");
                            elementName = "lfdnr_operation";
                            node = XmlFunctions.AddChildElement(artikelNode, elementName);
                            node.InnerText = surgery.Number.ToString();
                            elementName = "lfdnr";
                            node = XmlFunctions.AddChildElement(artikelNode, elementName);
                            node.InnerText = article.PositionNr.ToString();
                            elementName = "artikelnr";
                            node = XmlFunctions.AddChildElement(artikelNode, elementName);
                            node.InnerText = article.ArticleNr;
                            elementName = "artikeltyp";
                            node = XmlFunctions.AddChildElement(artikelNode, elementName);
                            node.InnerText = MainModel.Instance.GetKeyDescription("ArtikelTyp", article.ArticleTypeCode, false);
                            elementName = "hersteller";
                            node = XmlFunctions.AddChildElement(artikelNode, elementName);
                            node.InnerText = MainModel.Instance.GetKeyDescription("Hersteller", article.ProducerCode, false);
                            elementName = "bezeichnung";
                            node = XmlFunctions.AddChildElement(artikelNode, elementName);
                            node.InnerText = article.Description;
                            elementName = "charge";
                            node = XmlFunctions.AddChildElement(artikelNode, elementName);
                            node.InnerText = article.Lot;
                        }
                    }
                    else
                    {
                        // A surgery without articles still gets one opartikel entry carrying its
                        // number and empty fields, so every operation appears in the article part
                        // of the print.
                        var artikelNode = XmlFunctions.AddChildElement(fallNode, "opartikel");
                        elementName = "lfdnr_operation";
                        node = XmlFunctions.AddChildElement(artikelNode, elementName);
                        node.InnerText = surgery.Number.ToString();
                        elementName = "lfdnr";
                        node = XmlFunctions.AddChildElement(artikelNode, elementName);
                        node.InnerText = "";
                        elementName = "artikelnr";
                        node = XmlFunctions.AddChildElement(artikelNode, elementName);
                        node.InnerText = "";
                        elementName = "artikeltyp";
                        node = XmlFunctions.AddChildElement(artikelNode, elementName);
                        node.InnerText = "";
                        elementName = "hersteller";
                        node = XmlFunctions.AddChildElement(artikelNode, elementName);
                        node.InnerText = "";
                        elementName = "bezeichnung";
                        node = XmlFunctions.AddChildElement(artikelNode, elementName);
                        node.InnerText = "";
                        elementName = "charge";
                        node = XmlFunctions.AddChildElement(artikelNode, elementName);
                        node.InnerText = "";
                    }
                }
                // InnerXml returns the whole document as one string, including the declaration.
                return printXmlDoc.InnerXml;
            }
            catch (System.Exception ex)
            {
                // Any failure while building, such as a throwing lookup, is rethrown as one
                // exception with a fixed German message, with the original kept as the inner
                // exception. Unlike the service methods, this method leaves the error properties
                // alone.
                throw new System.Exception("Fehler beim Konvertieren in ein PrintXml.", ex);
            }
        }
    }
}
