/*
 * Exposes the application's localized interface texts as read-only instance properties, each read
 * straight from the project's generated resource class. Every getter is an expression body that
 * looks the text up again at each access, so nothing is cached, the class holds no state, and any
 * two instances return the same texts. The property name usually mirrors the resource key without
 * its underscore. Two members read keys whose names differ from their property names.
 */
namespace SolveVex.Helper
{
    /// <summary>
    /// Instance members, rather than static ones, let an object of this class act as a binding
    /// source or data context. The class raises no change notification. A binding therefore reads
    /// each text once and does not refresh on its own if the culture changes later. Re-evaluating
    /// the binding or supplying a new source is what brings in the new language.
    /// </summary>
    public class LocalizationHelper
    {
        /// <summary>
        /// Each getter calls a property of the generated strongly typed resource class, which looks
        /// the key up through its resource manager on every read. The culture in effect at that
        /// read decides which language comes back, and the neutral resources are used when a
        /// language lacks the key. Because these are compile-time members, removing or renaming a
        /// key in the resource file makes the matching line here fail to build. That keeps this
        /// list and the resource file in step.
        /// </summary>
        public string CaptionFile => Properties.Resources.Caption_File;
        public string CaptionClose => Properties.Resources.Caption_Close;
        public string CaptionExtra => Properties.Resources.Caption_Extra;
        public string CaptionReadLicFile => Properties.Resources.Caption_ReadLicFile;
        public string CaptionInfo => Properties.Resources.Caption_Info;
        public string CaptionHelp => Properties.Resources.Caption_Help;
        public string CaptionContact => Properties.Resources.Caption_Contact;
        public string CaptionLog => Properties.Resources.Caption_Log;
        public string CaptionLastError => Properties.Resources.Caption_LastError;
        public string CaptionCases => Properties.Resources.Caption_Cases;
        public string CaptionOverview => Properties.Resources.Caption_Overview;
        public string CaptionForTransfer => Properties.Resources.Caption_ForTransfer;
        public string CaptionArchive => Properties.Resources.Caption_Archive;
        public string CaptionNew => Properties.Resources.Caption_New;
        public string CaptionView => Properties.Resources.Caption_View;
        public string CaptionEdit => Properties.Resources.Caption_Edit;
        public string CaptionDelete => Properties.Resources.Caption_Delete;
        public string CaptionCopy => Properties.Resources.Caption_Copy;
        public string CaptionLock => Properties.Resources.Caption_Lock;
        public string CaptionUnlock => Properties.Resources.Caption_Unlock;
        public string CaptionUndo => Properties.Resources.Caption_Undo;
        public string CaptionPrintPassport => Properties.Resources.Caption_PrintPassport;
        public string CaptionLockedCases => Properties.Resources.Caption_LockedCases;
        public string CaptionArtikel => Properties.Resources.Caption_Artikel;
        public string CaptionSelfDisclosure => Properties.Resources.Caption_SelfDisclosure;
        public string CaptionRevocation => Properties.Resources.Caption_Revocation;
        public string CaptionUsers => Properties.Resources.Caption_Users;
        public string CaptionDoctors => Properties.Resources.Caption_Doctors;
        public string CaptionRework => Properties.Resources.Caption_Rework;
        public string CaptionPrint => Properties.Resources.Caption_Print;
        public string CaptionSendToReg => Properties.Resources.Caption_SendToReg;
        public string CaptionArea => Properties.Resources.Caption_Area;
        public string CaptionCommands => Properties.Resources.Caption_Commands;
        public string CaptionFunctions => Properties.Resources.Caption_Functions;
        public string CaptionCaseOverview => Properties.Resources.Caption_CaseOverview;
        public string CaptionSearchResult => Properties.Resources.Caption_SearchResult;
        public string CaptionViews => Properties.Resources.Caption_Views;
        public string CaptionState => Properties.Resources.Caption_State;
        public string CaptionKISCaseNr => Properties.Resources.Caption_KISCaseNr;
        public string CaptionPatName => Properties.Resources.Caption_PatName;
        public string CaptionEntryDate => Properties.Resources.Caption_EntryDate;
        public string CaptionSurgeryDate => Properties.Resources.Caption_SurgeryDate;
        public string CaptionAgeOnEntry => Properties.Resources.Caption_AgeOnEntry;
        public string CaptionAge => Properties.Resources.Caption_Age;
        public string CaptionBirthdayPat => Properties.Resources.Caption_BirthdayPat;
        public string CaptionInsuranceNr => Properties.Resources.Caption_InsuranceNr;
        public string CaptionSex => Properties.Resources.Caption_Sex;
        /// <summary>
        /// These four Assent captions and the four Long forms further down are eight independent
        /// keys. Lookup goes by key, not by position, so the different order of the Long group
        /// changes nothing.
        /// </summary>
        public string CaptionAssentReg => Properties.Resources.Caption_AssentReg;
        public string CaptionAssentSave => Properties.Resources.Caption_AssentSave;
        public string CaptionAssentWarn => Properties.Resources.Caption_AssentWarn;
        public string CaptionAssentStat => Properties.Resources.Caption_AssentStat;
        public string CaptionTypist => Properties.Resources.Caption_Typist;
        public string CaptionInsuranceInstitutionNr => Properties.Resources.Caption_InsuranceInstitutionNr;
        public string CaptionCreationDate => Properties.Resources.Caption_CreationDate;
        public string CaptionCreateCase => Properties.Resources.Caption_CreateCase;
        public string CaptionPatData => Properties.Resources.Caption_PatData;
        public string CaptionSurgeries => Properties.Resources.Caption_Surgeries;
        public string CaptionOK => Properties.Resources.Caption_OK;
        public string CaptionCancel => Properties.Resources.Caption_Cancel;
        /// <summary>
        /// The Long members are separate keys from the short captions above, such as
        /// CaptionEntryDate and CaptionKISCaseNr. Editing one text leaves its partner unchanged,
        /// and a missing translation falls back separately for each key.
        /// </summary>
        public string CaptionEntryDateLong => Properties.Resources.Caption_EntryDateLong;
        public string CaptionKISCaseNrLong => Properties.Resources.Caption_KISCaseNrLong;
        public string CaptionInsuranceInstitutionNrLong => Properties.Resources.Caption_InsuranceInstitutionNrLong;
        public string CaptionInsuranceNrLong => Properties.Resources.Caption_InsuranceNrLong;
        public string CaptionNameFirstName => Properties.Resources.Caption_NameFirstName;
        public string CaptionStreet => Properties.Resources.Caption_Street;
        public string CaptionZipTown => Properties.Resources.Caption_ZipTown;
        public string CaptionHeightAndWeight => Properties.Resources.Caption_HeightAndWeight;
        public string CaptionBirthday => Properties.Resources.Caption_Birthday;
        public string CaptionCreator => Properties.Resources.Caption_Creator;
        public string CaptionConsentPat => Properties.Resources.Caption_ConsentPat;
        public string CaptionSetAll => Properties.Resources.Caption_SetAll;
        /// <summary>
        /// Yes and No are plain resource texts like the rest and follow the same culture. Nothing
        /// in this class maps them to boolean values.
        /// </summary>
        public string CaptionYes => Properties.Resources.Caption_Yes;
        public string CaptionNo => Properties.Resources.Caption_No;
        public string CaptionAssentRegLong => Properties.Resources.Caption_AssentRegLong;
        public string CaptionAssentStatLong => Properties.Resources.Caption_AssentStatLong;
        public string CaptionAssentWarnLong => Properties.Resources.Caption_AssentWarnLong;
        public string CaptionAssentSaveLong => Properties.Resources.Caption_AssentSaveLong;
        public string CaptionSurgery => Properties.Resources.Caption_Surgery;
        public string CaptionAddSurgery => Properties.Resources.Caption_AddSurgery;
        public string CaptionDelSurgery => Properties.Resources.Caption_DelSurgery;
        /// <summary>
        /// Joint, side and similar labels here are display texts only. Nothing in this class ties
        /// them to stored values or enum members, so translating them changes only what is shown.
        /// </summary>
        public string CaptionJoint => Properties.Resources.Caption_Joint;
        public string CaptionHip => Properties.Resources.Caption_Hip;
        public string CaptionKnee => Properties.Resources.Caption_Knee;
        public string CaptionTotFem => Properties.Resources.Caption_TotFem;
        public string CaptionSide => Properties.Resources.Caption_Side;
        public string CaptionLeft => Properties.Resources.Caption_Left;
        public string CaptionRight => Properties.Resources.Caption_Right;
        public string CaptionSurgeryType => Properties.Resources.Caption_SurgeryType;
        public string CaptionSurgeon => Properties.Resources.Caption_Surgeon;
        public string CaptionPreOP => Properties.Resources.Caption_PreOP;
        public string CaptionReOPReason => Properties.Resources.Caption_ReOPReason;
        public string CaptionTwiceTimeChange => Properties.Resources.Caption_TwiceTimeChange;
        public string CaptionAttention => Properties.Resources.Caption_Attention;
        /// <summary>
        /// Not every member is a caption: Question_ and Info_ keys keep their prefix in the
        /// property name, so this prompt is found under QuestionAbortEdit. The getter only returns
        /// the text; it shows no dialog and evaluates no answer.
        /// </summary>
        public string QuestionAbortEdit => Properties.Resources.Question_AbortEdit;
        public string CaptionEditComment => Properties.Resources.Caption_EditComment;
        public string CaptionEditCaseComment => Properties.Resources.Caption_EditCaseComment;
        public string InfoEditCaseComment => Properties.Resources.Info_EditCaseComment;
        public string CaptionComponents => Properties.Resources.Caption_Components;
        public string CaptionQuickScan => Properties.Resources.Caption_QuickScan;
        public string CaptionNumber => Properties.Resources.Caption_Number;
        public string CaptionArticleNr => Properties.Resources.Caption_ArticleNr;
        public string CaptionArticleType => Properties.Resources.Caption_ArticleType;
        public string CaptionProducer => Properties.Resources.Caption_Producer;
        public string CaptionLot => Properties.Resources.Caption_Lot;
        public string CaptionDescription => Properties.Resources.Caption_Description;
        public string CaptionAmount => Properties.Resources.Caption_Amount;
        public string CaptionUnit => Properties.Resources.Caption_Unit;
        public string CaptionScanInputHere => Properties.Resources.Caption_ScanInputHere;
        public string CaptionSearch => Properties.Resources.Caption_Search;
        public string CaptionOPArticleScan => Properties.Resources.Caption_OPArticleScan;
        public string CaptionOPArticleData => Properties.Resources.Caption_OPArticleData;
        /// <summary>
        /// This is a separate key from CaptionArticleNr above, so the two texts are translated and
        /// changed independently.
        /// </summary>
        public string CaptionArtNr => Properties.Resources.Caption_ArtNr;
        public string CaptionSerialNumber => Properties.Resources.Caption_SerialNumber;
        public string CaptionLogin => Properties.Resources.Caption_Login;
        public string CaptionUserName => Properties.Resources.Caption_UserName;
        public string CaptionPassword => Properties.Resources.Caption_Password;
        public string CaptionLockOut => Properties.Resources.Caption_LockOut;
        /// <summary>
        /// Count captions come back exactly as stored, and no number is inserted here. Any count
        /// shown with them is added by the caller, as is any value for a placeholder the text may
        /// contain.
        /// </summary>
        public string CaptionCasesCount => Properties.Resources.Caption_CasesCount;
        public string CaptionEditCase => Properties.Resources.Caption_EditCase;
        public string CaptionViewCase => Properties.Resources.Caption_ViewCase;
        public string CaptionChangeDate => Properties.Resources.Caption_ChangeDate;
        public string CaptionProductSelection => Properties.Resources.Caption_ProductSelection;
        public string CaptionProductNumber => Properties.Resources.Caption_ProductNumber;
        public string CaptionProductType => Properties.Resources.Caption_ProductType;
        public string CaptionProductName => Properties.Resources.Caption_ProductName;
        public string CaptionLocked => Properties.Resources.Caption_Locked;
        public string CaptionReversed => Properties.Resources.Caption_Reversed;
        public string CaptionAdmin => Properties.Resources.Caption_Admin;
        public string CaptionLocalArticles => Properties.Resources.Caption_LocalArticles;
        /// <summary>
        /// The property name and the resource key differ here, so searching the resource file for
        /// the property name finds nothing. If either side is renamed, this line must still point
        /// at an existing key or the build fails.
        /// </summary>
        public string CaptionBraladorData => Properties.Resources.Caption_EprdData;
        public string CaptionModules => Properties.Resources.Caption_Modules;
        public string CaptionIdentInput => Properties.Resources.Caption_IdentInput;
        public string CaptionIdentification => Properties.Resources.Caption_Identification;
        public string CaptionArticleIdents => Properties.Resources.Caption_ArticleIdents;
        public string CaptionArticlesCount => Properties.Resources.Caption_ArticlesCount;
        public string CaptionUsersCount => Properties.Resources.Caption_UsersCount;
        public string CaptionDisplayName => Properties.Resources.Caption_DisplayName;
        public string CaptionRole => Properties.Resources.Caption_Role;
        public string CaptionPasswordRepeat => Properties.Resources.Caption_PasswordRepeat;
        public string CaptionSurgeons => Properties.Resources.Caption_Surgeons;
        public string CaptionTitle => Properties.Resources.Caption_Title;
        public string CaptionFirstName => Properties.Resources.Caption_FirstName;
        public string CaptionLastName => Properties.Resources.Caption_LastName;
        public string CaptionSurgeonsCount => Properties.Resources.Caption_SurgeonsCount;
        public string CaptionRevocationData => Properties.Resources.Caption_RevocationData;
        public string CaptionConsentRevocation => Properties.Resources.Caption_ConsentRevocation;
        public string CaptionFilteredCount => Properties.Resources.Caption_FilteredCount;
        public string CaptionNamePat => Properties.Resources.Caption_NamePat;
        public string CaptionRequestNr => Properties.Resources.Caption_RequestNr;
        public string CaptionConsentDisclosure => Properties.Resources.Caption_ConsentDisclosure;
        public string CaptionAssentDisclosure => Properties.Resources.Caption_AssentDisclosure;
        public string CaptionASA => Properties.Resources.Caption_ASA;
        public string CaptionQualImpInt => Properties.Resources.Caption_QualImpInt;
        public string CaptionEndoCertInt => Properties.Resources.Caption_EndoCertInt;
        public string CaptionPrintHandout => Properties.Resources.Caption_PrintHandout;
        public string CaptionMandantName => Properties.Resources.Caption_MandantName;
        public string CaptionMandantNr => Properties.Resources.Caption_MandantNr;
        public string CaptionLicense => Properties.Resources.Caption_License;
        public string CaptionIKNr => Properties.Resources.Caption_IKNr;
        public string CaptionBsNr => Properties.Resources.Caption_BsNr;
        public string CaptionStandort => Properties.Resources.Caption_Standort;

        public string InfoArticleScan => Properties.Resources.Info_ArticleScan;
        public string InfoNoScan => Properties.Resources.Info_NoScan;
        /// <summary>
        /// Like CaptionBraladorData, this property reads a key whose name differs from its own. The
        /// resource file must contain that key, not a key named after the property.
        /// </summary>
        public string CaptionSolveVexVersion => Properties.Resources.Caption_EprdEditVersion;
    }
}
