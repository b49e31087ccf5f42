/*
 * Holds the interface text for two languages as two fixed, shared instances of one class: Tr with
 * Turkish text and En with English text. The class declares one string property per piece of
 * visible text (menu entries, tooltips, labels, placeholders and status or error messages), and
 * each static instance fills those properties once in an object initializer. A caller picks one
 * instance and reads properties from it. Because the properties are init-only and the two fields
 * are static readonly, the text cannot change after type initialization, so any number of readers
 * can share Tr or En.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxmeTo.Services;

/// <summary>
/// Sealed, so no subclass can add or override text. Properties use init accessors, so values can be
/// set only in an object initializer like the ones that build Tr and En. Adding a language means
/// adding another static instance that sets the same properties, since nothing here copies values
/// from one table to another.
/// </summary>
public sealed class UiStrings
{
    /// <summary>
    /// Each property defaults to the empty string rather than null, so a property left out of an
    /// initializer reads as "" instead of throwing when used. An instance created with a bare new()
    /// therefore shows blank text everywhere.
    /// </summary>
    public string Ready { get; init; } = "";
    /// <summary>
    /// Both tables set the same value, "IxmeTo", so the title is not translated. Changing it means
    /// editing both initializers.
    /// </summary>
    public string AppTitle { get; init; } = "";
    /// <summary>
    /// MenuFile and File (further down) hold the same text in both languages, "Dosya" and "File".
    /// They are separate properties, so either can be reworded without touching the other.
    /// </summary>
    public string MenuFile { get; init; } = "";
    /// <summary>
    /// Menu labels that end in "..." carry the ellipsis inside the string itself. Nothing in this
    /// class adds or strips it, so a translation must keep it by hand where wanted.
    /// </summary>
    public string MenuNew { get; init; } = "";
    public string MenuOpen { get; init; } = "";
    public string MenuRecent { get; init; } = "";
    /// <summary>
    /// MenuSave, Save, SettingsSave and SignatureSave all read "Kaydet" or "Save" today. Each is
    /// its own key, so one context can be renamed alone.
    /// </summary>
    public string MenuSave { get; init; } = "";
    public string MenuSaveAs { get; init; } = "";
    public string MenuShare { get; init; } = "";
    public string MenuPrint { get; init; } = "";
    public string MenuCloseDocument { get; init; } = "";
    public string MenuExit { get; init; } = "";
    public string MenuSettings { get; init; } = "";
    public string MenuOpenSettings { get; init; } = "";
    public string MenuTools { get; init; } = "";
    public string MenuMerge { get; init; } = "";
    public string MenuSplit { get; init; } = "";
    public string MenuProtect { get; init; } = "";
    /// <summary>
    /// MenuDigitalSign covers the e-signature action, while MenuAddSignature on the next line
    /// covers placing a saved signature image. AddSignatureTooltip's text, "Add a saved visual
    /// signature", marks the difference between the two.
    /// </summary>
    public string MenuDigitalSign { get; init; } = "";
    public string MenuAddSignature { get; init; } = "";
    public string MenuRotate { get; init; } = "";
    public string MenuDeletePage { get; init; } = "";
    public string MenuAddText { get; init; } = "";
    public string MenuAddDate { get; init; } = "";
    public string MenuAddImage { get; init; } = "";
    public string MenuCopyCurrentPageText { get; init; } = "";
    public string MenuCopyDocumentText { get; init; } = "";
    /// <summary>
    /// The copy-as-table label pairs with CopyPageTableDone, the status text reported after that
    /// copy finishes.
    /// </summary>
    public string MenuCopyCurrentPageTable { get; init; } = "";
    public string MenuScreenshot { get; init; } = "";
    public string MenuHelp { get; init; } = "";
    public string MenuCheckUpdates { get; init; } = "";
    public string MenuAbout { get; init; } = "";
    public string RecentFiles { get; init; } = "";
    /// <summary>
    /// Empty is visible placeholder text, "(empty)" or "(boş)" with parentheses included. It should
    /// not be confused with the "" default that every property starts with.
    /// </summary>
    public string Empty { get; init; } = "";
    public string ClearList { get; init; } = "";
    /// <summary>
    /// Keyboard shortcuts such as "(Ctrl+N)" appear in tooltips only as literal text. Nothing in
    /// this class links them to a key binding, so a changed shortcut has to be edited in both the
    /// Tr and En strings.
    /// </summary>
    public string NewTooltip { get; init; } = "";
    public string OpenTooltip { get; init; } = "";
    public string RecentTooltip { get; init; } = "";
    public string SaveTooltip { get; init; } = "";
    public string SaveAsTooltip { get; init; } = "";
    public string ShareTooltip { get; init; } = "";
    public string PrintTooltip { get; init; } = "";
    public string MergeTooltip { get; init; } = "";
    public string SplitTooltip { get; init; } = "";
    public string ProtectTooltip { get; init; } = "";
    public string DigitalSignTooltip { get; init; } = "";
    public string AddSignatureTooltip { get; init; } = "";
    public string RotateTooltip { get; init; } = "";
    public string DeletePageTooltip { get; init; } = "";
    public string AddTextTooltip { get; init; } = "";
    public string AddDateTooltip { get; init; } = "";
    public string AddImageTooltip { get; init; } = "";
    /// <summary>
    /// The notebook tooltip text ("Open/close notebook") describes a toggle, so one string serves
    /// both states of the panel.
    /// </summary>
    public string NotesPanelTooltip { get; init; } = "";
    public string StickyNoteTooltip { get; init; } = "";
    public string HighlightTooltip { get; init; } = "";
    public string CalloutTooltip { get; init; } = "";
    /// <summary>
    /// DrawingToolsTooltip names the group of shape tools. DrawingTooltip on the next line is,
    /// despite its name, the rectangle tool in both tables ("Draw rectangle", "Dikdörtgen çiz").
    /// </summary>
    public string DrawingToolsTooltip { get; init; } = "";
    public string DrawingTooltip { get; init; } = "";
    public string EllipseTooltip { get; init; } = "";
    public string LineTooltip { get; init; } = "";
    public string PencilTooltip { get; init; } = "";
    public string EraserTooltip { get; init; } = "";
    /// <summary>
    /// The two tables are not word-for-word copies. For example, En CommentLabel is "Note" while Tr
    /// uses "Yorum", and En CalloutWatermark is "Write a note" while Tr says "Açıklama yazın".
    /// Wording choices have to be checked per language.
    /// </summary>
    public string CalloutLabel { get; init; } = "";
    /// <summary>
    /// Properties ending in Watermark hold hint text for empty inputs, for example "Write a
    /// comment" for the comment box.
    /// </summary>
    public string CalloutWatermark { get; init; } = "";
    public string CommentLabel { get; init; } = "";
    public string CommentWatermark { get; init; } = "";
    public string OptionsLabel { get; init; } = "";
    public string NotesTitle { get; init; } = "";
    public string InsertTable { get; init; } = "";
    public string InsertChecklist { get; init; } = "";
    public string AlignLeft { get; init; } = "";
    public string AlignCenter { get; init; } = "";
    public string AlignRight { get; init; } = "";
    public string TextColor { get; init; } = "";
    public string ShareNotes { get; init; } = "";
    public string SaveNotesToDocument { get; init; } = "";
    /// <summary>
    /// The token "hll" stands unchanged in both values ("hll Kaydet", "Save hll"). Only the verb
    /// around it is translated.
    /// </summary>
    public string SaveWorkspace { get; init; } = "";
    public string NoteWatermark { get; init; } = "";
    /// <summary>
    /// NotesFooterHint is a full two-sentence paragraph rather than a short label, so the view that
    /// shows it has to leave room for wrapped text in both languages.
    /// </summary>
    public string NotesFooterHint { get; init; } = "";
    public string ScreenshotTooltip { get; init; } = "";
    public string PrevPageTooltip { get; init; } = "";
    public string NextPageTooltip { get; init; } = "";
    /// <summary>
    /// The page navigation tooltips cite PgUp and PgDn, while PreviousTooltip and NextTooltip
    /// further down cite Shift+F3 and F3. The latter pair belongs to stepping through search
    /// results, not pages.
    /// </summary>
    public string SearchTooltip { get; init; } = "";
    public string ZoomOutTooltip { get; init; } = "";
    public string ZoomFitTooltip { get; init; } = "";
    /// <summary>
    /// "Ctrl++" is Ctrl plus the plus key. It is the same literal text in both tables, and so is
    /// "Ctrl+-" for zooming out.
    /// </summary>
    public string ZoomInTooltip { get; init; } = "";
    public string ThemeTooltip { get; init; } = "";
    public string SearchPlaceholder { get; init; } = "";
    /// <summary>
    /// PreviousTooltip, NextTooltip and CloseTooltip carry search bar shortcuts (Shift+F3, F3,
    /// Esc). They are kept apart from the page navigation tooltips above.
    /// </summary>
    public string PreviousTooltip { get; init; } = "";
    public string NextTooltip { get; init; } = "";
    public string CloseTooltip { get; init; } = "";
    public string Pages { get; init; } = "";
    public string AddPage { get; init; } = "";
    public string AddPageTooltip { get; init; } = "";
    /// <summary>
    /// EmptyDocumentHint mentions both opening and dropping a file, so its text names two ways in.
    /// </summary>
    public string EmptyDocumentHint { get; init; } = "";
    public string OpenPdf { get; init; } = "";
    public string Downloads { get; init; } = "";
    public string SelectAreaHint { get; init; } = "";
    public string DocumentInfo { get; init; } = "";
    public string File { get; init; } = "";
    public string PageCount { get; init; } = "";
    public string CurrentPage { get; init; } = "";
    public string QuickActions { get; init; } = "";
    public string RotatePage { get; init; } = "";
    public string SetPassword { get; init; } = "";
    public string SplitPages { get; init; } = "";
    public string Print { get; init; } = "";
    public string DigitalSign { get; init; } = "";
    public string AddSignature { get; init; } = "";
    public string Keyboard { get; init; } = "";
    public string Open { get; init; } = "";
    public string Save { get; init; } = "";
    public string ZoomInOut { get; init; } = "";
    public string DeletePage { get; init; } = "";
    /// <summary>
    /// SearchNoText differs from SearchNotFound. Its text says the document has no text at all,
    /// possibly a scanned PDF, while SearchNotFound reports only that the query did not match.
    /// </summary>
    public string SearchNoText { get; init; } = "";
    public string SearchNotFound { get; init; } = "";
    public string Searching { get; init; } = "";
    /// <summary>
    /// SearchMatchesSuffix is a bare word, "matches" or "eşleşme", with no number and no leading
    /// space. Whoever builds the result message supplies the count and the separator, for example 3
    /// + " " + "matches" giving "3 matches".
    /// </summary>
    public string SearchMatchesSuffix { get; init; } = "";
    public string SettingsTitle { get; init; } = "";
    public string SettingsLanguage { get; init; } = "";
    public string SettingsLanguageHelp { get; init; } = "";
    public string SettingsTheme { get; init; } = "";
    public string SettingsCancel { get; init; } = "";
    public string SettingsSave { get; init; } = "";
    /// <summary>
    /// The language names are themselves localized: Tr shows "Türkçe" and "English", while En shows
    /// "Turkish" and "English". EnglishName reads "English" in both tables, but TurkishName changes
    /// with the active table.
    /// </summary>
    public string TurkishName { get; init; } = "";
    public string EnglishName { get; init; } = "";
    public string HelpAboutTitle { get; init; } = "";
    public string HelpUpdateTitle { get; init; } = "";
    /// <summary>
    /// UpToDate, UpdateAvailable, UpdateInstallPrompt, DownloadingUpdate and UpdateCheckFailed are
    /// separate messages for the different outcomes of an update check. UpdateInstallPrompt is a
    /// question ("Download and install now?") meant to sit beside UpdateAvailable rather than stand
    /// alone.
    /// </summary>
    public string UpToDate { get; init; } = "";
    public string UpdateAvailable { get; init; } = "";
    public string UpdateInstallPrompt { get; init; } = "";
    public string DownloadingUpdate { get; init; } = "";
    public string UpdateCheckFailed { get; init; } = "";
    /// <summary>
    /// CopyNoText reports that nothing copyable was found, which is distinct from CopyFailed
    /// further down, the message for a copy to the clipboard that failed.
    /// </summary>
    public string CopyNoText { get; init; } = "";
    public string CopyPageTextDone { get; init; } = "";
    public string CopyDocumentTextDone { get; init; } = "";
    public string CopyPageTableDone { get; init; } = "";
    public string CopyFailed { get; init; } = "";
    public string SignatureLibraryTitle { get; init; } = "";
    public string SignatureLibraryHelp { get; init; } = "";
    public string SignatureImportTitle { get; init; } = "";
    public string SignatureImportHelp { get; init; } = "";
    public string SignatureAddFromFile { get; init; } = "";
    public string SignatureDelete { get; init; } = "";
    public string SignatureUse { get; init; } = "";
    public string SignatureSave { get; init; } = "";
    public string SignatureEmpty { get; init; } = "";
    public string SignatureColor { get; init; } = "";
    /// <summary>
    /// SignatureColorOriginal and SignatureBefore both read "Original" or "Orijinal". They are
    /// separate keys, so the color choice and the before-preview caption can be reworded
    /// independently.
    /// </summary>
    public string SignatureColorOriginal { get; init; } = "";
    public string SignatureColorBlack { get; init; } = "";
    public string SignatureColorBlue { get; init; } = "";
    public string SignatureColorRed { get; init; } = "";
    public string SignatureColorGreen { get; init; } = "";
    /// <summary>
    /// The background-removal label says "Make background transparent", and SignatureImportHelp
    /// above describes the result as a transparent PNG. Both texts should stay consistent if either
    /// is changed.
    /// </summary>
    public string SignatureRemoveBackground { get; init; } = "";
    /// <summary>
    /// SignatureTolerance is translated as "Tolerance" in En but "Hassasiyet" in Tr, a word closer
    /// to sensitivity. The two tables phrase this control differently.
    /// </summary>
    public string SignatureTolerance { get; init; } = "";
    /// <summary>
    /// SignatureBefore and SignatureAfter are a pair of captions, "Original" and "Transparent
    /// preview", for showing the image before and after background removal.
    /// </summary>
    public string SignatureBefore { get; init; } = "";
    public string SignatureAfter { get; init; } = "";
    public string SignatureSelectFileTitle { get; init; } = "";
    /// <summary>
    /// SignatureImageFileType is a short name for a kind of file, "Signature image", as opposed to
    /// SignatureSelectFileTitle above, which is a full title for choosing one.
    /// </summary>
    public string SignatureImageFileType { get; init; } = "";
    /// <summary>
    /// SignatureAddedStatus tells the user that the placed signature can be dragged and resized.
    /// The text itself separates its two parts with " - ".
    /// </summary>
    public string SignatureAddedStatus { get; init; } = "";
    public string SignatureSavedStatus { get; init; } = "";
    public string SignatureDeletedStatus { get; init; } = "";
    public string SignatureSaveFailed { get; init; } = "";

    /// <summary>
    /// Turkish table, built once when the type is first used. Since the properties are init-only,
    /// this initializer is the only place these values are set. A property dropped from the list
    /// reads as "" instead of causing a build error, so new properties must be added here and in En
    /// by hand.
    /// </summary>
    public static readonly UiStrings Tr = new()
    {
        Ready = "Hazır",
        AppTitle = "IxmeTo",
        MenuFile = "Dosya",
        MenuNew = "Yeni PDF...",
        MenuOpen = "Aç...",
        MenuRecent = "Son dosyalar",
        MenuSave = "Kaydet",
        MenuSaveAs = "Farklı kaydet...",
        MenuShare = "Paylaş...",
        MenuPrint = "Yazdır...",
        MenuCloseDocument = "Belgeyi kapat",
        MenuExit = "Çıkış",
        MenuSettings = "Ayarlar",
        MenuOpenSettings = "Tercihler...",
        MenuTools = "Araçlar",
        MenuMerge = "PDF birleştir",
        MenuSplit = "PDF böl",
        MenuProtect = "Şifre ile koru",
        MenuDigitalSign = "E-imza ile imzala",
        MenuAddSignature = "İmza ekle",
        MenuRotate = "Sayfayı döndür",
        MenuDeletePage = "Sayfayı sil",
        MenuAddText = "Yazı ekle",
        MenuAddDate = "Tarih ekle",
        MenuAddImage = "Resim ekle",
        MenuCopyCurrentPageText = "Geçerli sayfa metnini kopyala",
        MenuCopyDocumentText = "Belge metnini kopyala",
        MenuCopyCurrentPageTable = "Geçerli sayfayı tablo olarak kopyala",
        MenuScreenshot = "Ekran görüntüsü",
        MenuHelp = "Yardım",
        MenuCheckUpdates = "Güncellemeleri denetle",
        MenuAbout = "Hakkında",
        RecentFiles = "Son Dosyalar",
        Empty = "(boş)",
        ClearList = "Listeyi Temizle",
        NewTooltip = "Yeni PDF oluştur (Ctrl+N)",
        OpenTooltip = "Aç (Ctrl+O)",
        RecentTooltip = "Son açılan dosyalar",
        SaveTooltip = "Kaydet (Ctrl+S)",
        SaveAsTooltip = "Farklı kaydet (Ctrl+Shift+S)",
        ShareTooltip = "PDF paylaş",
        PrintTooltip = "Yazdır (Ctrl+P)",
        MergeTooltip = "PDF birleştir",
        SplitTooltip = "PDF böl",
        ProtectTooltip = "Şifre ile koru",
        DigitalSignTooltip = "Dijital imza (e-imza)",
        AddSignatureTooltip = "Kayıtlı görsel imza ekle",
        RotateTooltip = "Sayfayı döndür (Ctrl+R)",
        DeletePageTooltip = "Sayfayı sil (Delete)",
        AddTextTooltip = "Yazı ekle",
        AddDateTooltip = "Tarih ekle",
        AddImageTooltip = "Resim ekle",
        NotesPanelTooltip = "Not defterini aç/kapat",
        StickyNoteTooltip = "Yorum ekle",
        HighlightTooltip = "Vurgu",
        CalloutTooltip = "Açıklama kutusu ekle",
        DrawingToolsTooltip = "Şekil çiz",
        DrawingTooltip = "Dikdörtgen çiz",
        EllipseTooltip = "Elips çiz",
        LineTooltip = "Çizgi çiz",
        PencilTooltip = "Kalem",
        EraserTooltip = "Silgi",
        CalloutLabel = "Açıklama",
        CalloutWatermark = "Açıklama yazın",
        CommentLabel = "Yorum",
        CommentWatermark = "Yorum yazın",
        OptionsLabel = "Seçenekler",
        NotesTitle = "Not Defteri",
        InsertTable = "Tablo",
        InsertChecklist = "Liste",
        AlignLeft = "Sola Yasla",
        AlignCenter = "Ortala",
        AlignRight = "Sağa Yasla",
        TextColor = "Metin Rengi",
        ShareNotes = "Paylaş",
        SaveNotesToDocument = "Belgeye Ekle",
        SaveWorkspace = "hll Kaydet",
        NoteWatermark = "Notlarınızı buraya yazın...",
        NotesFooterHint = "PDF ile etkileşime geçtiğinizde not defteri kapanır. Paylaş, notları ayrı PDF yapar ve asıl belgeyi ek dosya olarak ekler.",
        ScreenshotTooltip = "Ekran görüntüsü",
        PrevPageTooltip = "Önceki sayfa (PgUp)",
        NextPageTooltip = "Sonraki sayfa (PgDn)",
        SearchTooltip = "Ara (Ctrl+F)",
        ZoomOutTooltip = "Uzaklaştır (Ctrl+-)",
        ZoomFitTooltip = "Sığdır (Ctrl+0)",
        ZoomInTooltip = "Yakınlaştır (Ctrl++)",
        ThemeTooltip = "Temayı değiştir",
        SearchPlaceholder = "Belgede ara...",
        PreviousTooltip = "Önceki (Shift+F3)",
        NextTooltip = "Sonraki (F3)",
        CloseTooltip = "Kapat (Esc)",
        Pages = "Sayfalar",
        AddPage = "Sayfa Ekle",
        AddPageTooltip = "PDF, JPG veya PNG ekle",
        EmptyDocumentHint = "PDF dosyası açın veya bu pencereye sürükleyin",
        OpenPdf = "PDF Aç",
        Downloads = "İndirilenler",
        SelectAreaHint = "Sayfada bir alan seçin (Esc ile iptal)",
        DocumentInfo = "Belge Bilgisi",
        File = "Dosya",
        PageCount = "Sayfa Sayısı",
        CurrentPage = "Mevcut Sayfa",
        QuickActions = "Hızlı Eylemler",
        RotatePage = "Sayfayı Döndür",
        SetPassword = "Şifre Koy",
        SplitPages = "Sayfaları Böl",
        Print = "Yazdır",
        DigitalSign = "E-imza ile İmzala",
        AddSignature = "İmza Ekle",
        Keyboard = "Klavye",
        Open = "Aç",
        Save = "Kaydet",
        ZoomInOut = "Yakınlaştır / Uzaklaştır",
        DeletePage = "Sayfa Sil",
        SearchNoText = "Metin bulunamadı (taranmış PDF olabilir)",
        SearchNotFound = "Bulunamadı",
        Searching = "Aranıyor...",
        SearchMatchesSuffix = "eşleşme",
        SettingsTitle = "Ayarlar",
        SettingsLanguage = "Dil",
        SettingsLanguageHelp = "Arayüz dili hemen uygulanır.",
        SettingsTheme = "Tema",
        SettingsCancel = "İptal",
        SettingsSave = "Kaydet",
        TurkishName = "Türkçe",
        EnglishName = "English",
        HelpAboutTitle = "Hakkında",
        HelpUpdateTitle = "Güncelleme Denetimi",
        UpToDate = "Güncel sürümü kullanıyorsunuz.",
        UpdateAvailable = "Yeni sürüm mevcut.",
        UpdateInstallPrompt = "Şimdi indirip kurulsun mu?",
        DownloadingUpdate = "Güncelleme indiriliyor...",
        UpdateCheckFailed = "Güncelleme denetlenemedi.",
        CopyNoText = "Kopyalanabilir metin bulunamadı.",
        CopyPageTextDone = "Geçerli sayfa metni panoya kopyalandı.",
        CopyDocumentTextDone = "Belge metni panoya kopyalandı.",
        CopyPageTableDone = "Geçerli sayfa tablo metni panoya kopyalandı.",
        CopyFailed = "Panoya kopyalanamadı.",
        SignatureLibraryTitle = "İmza Ekle",
        SignatureLibraryHelp = "Kayıtlı imzalardan birini seçin veya yeni imza dosyası ekleyin.",
        SignatureImportTitle = "İmzayı Hazırla",
        SignatureImportHelp = "Arka planı kaldırarak imzayı transparan PNG olarak kaydedin.",
        SignatureAddFromFile = "Dosyadan ekle",
        SignatureDelete = "Sil",
        SignatureUse = "PDF'e ekle",
        SignatureSave = "Kaydet",
        SignatureEmpty = "Kayıtlı imza yok.",
        SignatureColor = "İmza rengi",
        SignatureColorOriginal = "Orijinal",
        SignatureColorBlack = "Siyah",
        SignatureColorBlue = "Mavi",
        SignatureColorRed = "Kırmızı",
        SignatureColorGreen = "Yeşil",
        SignatureRemoveBackground = "Arka planı transparan yap",
        SignatureTolerance = "Hassasiyet",
        SignatureBefore = "Orijinal",
        SignatureAfter = "Transparan önizleme",
        SignatureSelectFileTitle = "İmza dosyası seç",
        SignatureImageFileType = "İmza resmi",
        SignatureAddedStatus = "İmza eklendi - sürükleyip boyutlandırabilirsiniz.",
        SignatureSavedStatus = "İmza kaydedildi.",
        SignatureDeletedStatus = "İmza silindi.",
        SignatureSaveFailed = "İmza kaydedilemedi."
    };

    /// <summary>
    /// English table, with the same property names as Tr in the same order, which makes a
    /// line-by-line comparison of the two initializers practical. As with Tr, a property omitted
    /// here silently reads as the empty string.
    /// </summary>
    public static readonly UiStrings En = new()
    {
        Ready = "Ready",
        AppTitle = "IxmeTo",
        MenuFile = "File",
        MenuNew = "New PDF...",
        MenuOpen = "Open...",
        MenuRecent = "Recent files",
        MenuSave = "Save",
        MenuSaveAs = "Save as...",
        MenuShare = "Share...",
        MenuPrint = "Print...",
        MenuCloseDocument = "Close document",
        MenuExit = "Exit",
        MenuSettings = "Settings",
        MenuOpenSettings = "Preferences...",
        MenuTools = "Tools",
        MenuMerge = "Merge PDF",
        MenuSplit = "Split PDF",
        MenuProtect = "Password protect",
        MenuDigitalSign = "Digital signature",
        MenuAddSignature = "Add signature",
        MenuRotate = "Rotate page",
        MenuDeletePage = "Delete page",
        MenuAddText = "Add text",
        MenuAddDate = "Add date",
        MenuAddImage = "Add image",
        MenuCopyCurrentPageText = "Copy current page text",
        MenuCopyDocumentText = "Copy document text",
        MenuCopyCurrentPageTable = "Copy current page as table",
        MenuScreenshot = "Screenshot",
        MenuHelp = "Help",
        MenuCheckUpdates = "Check for updates",
        MenuAbout = "About",
        RecentFiles = "Recent Files",
        Empty = "(empty)",
        ClearList = "Clear List",
        NewTooltip = "Create a new PDF (Ctrl+N)",
        OpenTooltip = "Open (Ctrl+O)",
        RecentTooltip = "Recent files",
        SaveTooltip = "Save (Ctrl+S)",
        SaveAsTooltip = "Save as (Ctrl+Shift+S)",
        ShareTooltip = "Share PDF",
        PrintTooltip = "Print (Ctrl+P)",
        MergeTooltip = "Merge PDF",
        SplitTooltip = "Split PDF",
        ProtectTooltip = "Password protect",
        DigitalSignTooltip = "Digital signature",
        AddSignatureTooltip = "Add a saved visual signature",
        RotateTooltip = "Rotate page (Ctrl+R)",
        DeletePageTooltip = "Delete page (Delete)",
        AddTextTooltip = "Add text",
        AddDateTooltip = "Add date",
        AddImageTooltip = "Add image",
        NotesPanelTooltip = "Open/close notebook",
        StickyNoteTooltip = "Add comment",
        HighlightTooltip = "Highlight",
        CalloutTooltip = "Add callout",
        DrawingToolsTooltip = "Drawing tools",
        DrawingTooltip = "Draw rectangle",
        EllipseTooltip = "Draw ellipse",
        LineTooltip = "Draw line",
        PencilTooltip = "Pencil",
        EraserTooltip = "Eraser",
        CalloutLabel = "Callout",
        CalloutWatermark = "Write a note",
        CommentLabel = "Note",
        CommentWatermark = "Write a comment",
        OptionsLabel = "Options",
        NotesTitle = "Notebook",
        InsertTable = "Table",
        InsertChecklist = "List",
        AlignLeft = "Align Left",
        AlignCenter = "Center",
        AlignRight = "Align Right",
        TextColor = "Text Color",
        ShareNotes = "Share",
        SaveNotesToDocument = "Add to Document",
        SaveWorkspace = "Save hll",
        NoteWatermark = "Write your notes here...",
        NotesFooterHint = "The notebook closes when you interact with the PDF. Share exports notes as a separate PDF and attaches the original document.",
        ScreenshotTooltip = "Screenshot",
        PrevPageTooltip = "Previous page (PgUp)",
        NextPageTooltip = "Next page (PgDn)",
        SearchTooltip = "Search (Ctrl+F)",
        ZoomOutTooltip = "Zoom out (Ctrl+-)",
        ZoomFitTooltip = "Fit (Ctrl+0)",
        ZoomInTooltip = "Zoom in (Ctrl++)",
        ThemeTooltip = "Toggle theme",
        SearchPlaceholder = "Search document...",
        PreviousTooltip = "Previous (Shift+F3)",
        NextTooltip = "Next (F3)",
        CloseTooltip = "Close (Esc)",
        Pages = "Pages",
        AddPage = "Add Page",
        AddPageTooltip = "Add PDF, JPG or PNG",
        EmptyDocumentHint = "Open a PDF or drop it into this window",
        OpenPdf = "Open PDF",
        Downloads = "Downloads",
        SelectAreaHint = "Select an area on the page (Esc to cancel)",
        DocumentInfo = "Document Info",
        File = "File",
        PageCount = "Page Count",
        CurrentPage = "Current Page",
        QuickActions = "Quick Actions",
        RotatePage = "Rotate Page",
        SetPassword = "Set Password",
        SplitPages = "Split Pages",
        Print = "Print",
        DigitalSign = "Sign with E-signature",
        AddSignature = "Add Signature",
        Keyboard = "Keyboard",
        Open = "Open",
        Save = "Save",
        ZoomInOut = "Zoom in / Zoom out",
        DeletePage = "Delete Page",
        SearchNoText = "No text found (this may be a scanned PDF)",
        SearchNotFound = "Not found",
        Searching = "Searching...",
        SearchMatchesSuffix = "matches",
        SettingsTitle = "Settings",
        SettingsLanguage = "Language",
        SettingsLanguageHelp = "The interface language is applied immediately.",
        SettingsTheme = "Theme",
        SettingsCancel = "Cancel",
        SettingsSave = "Save",
        TurkishName = "Turkish",
        EnglishName = "English",
        HelpAboutTitle = "About",
        HelpUpdateTitle = "Update Check",
        UpToDate = "You are running the latest version.",
        UpdateAvailable = "A new version is available.",
        UpdateInstallPrompt = "Download and install now?",
        DownloadingUpdate = "Downloading update...",
        UpdateCheckFailed = "Could not check for updates.",
        CopyNoText = "No copyable text was found.",
        CopyPageTextDone = "Current page text copied to clipboard.",
        CopyDocumentTextDone = "Document text copied to clipboard.",
        CopyPageTableDone = "Current page table text copied to clipboard.",
        CopyFailed = "Could not copy to clipboard.",
        SignatureLibraryTitle = "Add Signature",
        SignatureLibraryHelp = "Choose a saved signature or add a new signature image.",
        SignatureImportTitle = "Prepare Signature",
        SignatureImportHelp = "Remove the background and save the signature as a transparent PNG.",
        SignatureAddFromFile = "Add from file",
        SignatureDelete = "Delete",
        SignatureUse = "Add to PDF",
        SignatureSave = "Save",
        SignatureEmpty = "No saved signatures.",
        SignatureColor = "Signature color",
        SignatureColorOriginal = "Original",
        SignatureColorBlack = "Black",
        SignatureColorBlue = "Blue",
        SignatureColorRed = "Red",
        SignatureColorGreen = "Green",
        SignatureRemoveBackground = "Make background transparent",
        SignatureTolerance = "Tolerance",
        SignatureBefore = "Original",
        SignatureAfter = "Transparent preview",
        SignatureSelectFileTitle = "Select signature file",
        SignatureImageFileType = "Signature image",
        SignatureAddedStatus = "Signature added - drag and resize it.",
        SignatureSavedStatus = "Signature saved.",
        SignatureDeletedStatus = "Signature deleted.",
        SignatureSaveFailed = "Could not save the signature."
    };
}
