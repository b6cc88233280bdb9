/*
 * Loads one video into a WPF MediaElement, lets the user mark a start and end on a drawn timeline,
 * and has ffmpeg (through FFMpegCore, or as direct child processes for thumbnails) write the
 * selected range to a new file. A file from the browse dialog or a drop goes to LoadFile, which
 * sets the player source. MediaPlayer_Opened then reads the duration, fills the range boxes and
 * starts extracting background thumbnails. The hh:mm:ss text in txtStart and txtEnd is the shared
 * selection state: UpdateDuration, the canvas drawing, segment preview and conversion each parse
 * it on their own. BtnConvert_Click takes a snapshot of the license state and the option controls,
 * then builds arguments for one of three paths: GIF, stream copy or re-encode. Theme, language,
 * license and update-banner state are set up in a fixed order in the constructor and kept in small
 * files under the user's application-data folder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using FFMpegCore;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace VideoTrimmerWPF;

public partial class MainWindow : Window
{
    // ── Version & constants ────────────────────────────────────────────
    private const string AppVersion = "1.2.8";
    /// <summary>
    /// Folder name under the roaming application-data directory. The language file, the settings
    /// file, the license file and the fallback ffmpeg.exe location all live in it.
    /// </summary>
    private const string AppDataDir = "VideoTrimmer";
    private const string LicenseName = "license.dat";
    /// <summary>
    /// Number of equal-width slots on the timeline. ExtractThumbnailsAsync requests one frame per
    /// slot and LayoutThumbnails divides the canvas width by this same value, so changing it
    /// changes both the frame count and the slot width.
    /// </summary>
    private const int ThumbnailSlots = 14;
    /// <summary>
    /// The only codes LoadLanguage accepts from the saved language file; any other content falls
    /// back to the system culture. Czech uses "cz" here, so LoadLanguage maps the culture code "cs"
    /// onto it.
    /// </summary>
    private static readonly string[] LangCodes = { "sk", "en", "cz", "de" };
    /// <summary>
    /// Recomputed on each access from the application-data folder, so reading and writing always
    /// agree on the same location.
    /// </summary>
    private string LangPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataDir, "lang.dat");

    // ── Translations ──────────────────────────────────────────────────
    private static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> TR = new()
    {
        ["sk"] = new()
        {
            ["ready"]              = "Pripravené",
            ["loading"]            = "Načítavam…",
            ["dlg_select_video"]   = "Vybrať video súbor",
            ["dlg_select_output_folder"] = "Vybrať výstupný priečinok",
            ["trim"]               = "Orezať video",
            ["donate"]             = "♥  Podporte vývoj",
            ["subtitle"]           = "Orezanie MOV a MP4 — presnosť na snímku",
            ["drop_text"]          = "Pretiahnite video sem alebo kliknite Prehľadať",
            ["change_file"]        = "Zmeniť súbor",
            ["browse_file"]        = "Prehľadať...",
            ["start_time"]         = "Začiatok",
            ["end_time"]           = "Koniec",
            ["duration"]           = "Dĺžka výberu",
            ["options"]            = "NASTAVENIA",
            ["out_format"]         = "Výstupný formát",
            ["out_folder"]         = "Výstupný priečinok",
            ["same_src"]           = "Rovnaký ako zdroj",
            ["fast_trim"]          = "🔒 Rýchle orezanie — stream copy, presné na snímku",
            ["set_start"]          = "[ Nastaviť začiatok",
            ["set_end"]            = "Nastaviť koniec ]",
            ["preview_seg"]        = "▶ Prehrať výber",
            ["fade_in"]            = "🔒 Fade In (s)",
            ["fade_out"]           = "🔒 Fade Out (s)",
            ["no_audio"]           = "🔒 Odstraniť zvukovú stopu",
            ["speed_label"]        = "🔒 Rýchlosť",
            ["quality_label"]      = "🔒 Kvalita (re-encode)",
            ["pro_section"]        = "🔒 PRO FUNKCIE",
            ["pro_card_title"]     = "Odomkni Pro — jednorazovo $8.99",
            ["pro_feat_1"]         = "✓  Rýchle orezanie (stream copy, presné na snímku)",
            ["pro_feat_2"]         = "✓  Fade In / Fade Out efekty",
            ["pro_feat_3"]         = "✓  Odstraniť zvukovú stopu z videa",
            ["pro_feat_4"]         = "✓  Zmena rýchlosti videa (0.25× – 2×)",
            ["pro_feat_5"]         = "✓  Nastavenie kvality pri rekódovaní (10–100%)",
            ["buy_pro"]            = "Kúpiť Pro — $8.99",
            ["have_key"]           = "Mám licenčný kľúč",
            ["pro_active_title"]   = "Video Trimmer Pro — Aktivované",
            ["pro_active_sub"]     = "Rýchle orezanie · Fade efekty · Rýchlosť · Kvalita",
            ["manage_lic"]         = "Deaktivovať",
            ["deact_title"]        = "Deaktivovať licenciu",
            ["deact_confirm"]      = "Naozaj chcete deaktivovať licenciu?",
            ["update_msg"]         = "Dostupná nová verzia {0} —",
            ["update_download"]    = "Stiahnuť aktualizáciu →",
            ["trimming"]           = "Orezávam...",
            ["cancel"]             = "Zrušiť",
            ["cancelled"]          = "Zrušené",
            ["done"]               = "Hotovo ✓",
            ["pick_folder"]        = "📁 Uložiť do...",
            ["open_output"]        = "Otvoriť výstup",
            ["err_start"]          = "Neplatný čas začiatku",
            ["err_end"]            = "Neplatný čas konca",
            ["err_range"]          = "Koniec musí byť po začiatku",
            ["err_ffmpeg"]         = "FFmpeg nenájdený. Nainštalujte aplikáciu cez inštalátor.",
            ["lic_title"]          = "Odomknúť Pro",
            ["lic_sub"]            = "Kúpili ste licenciu? Vložte kľúč nižšie.",
            ["lic_buy"]            = "Kúpiť Pro →",
            ["lic_or"]             = "— alebo zadajte existujúci kľúč —",
            ["lic_activate"]       = "Aktivovať",
            ["lic_cancel"]         = "Zrušiť",
            ["lic_invalid"]        = "❌ Neplatný licenčný kľúč.",
            ["lic_success"]        = "Pro odomknuté! Ďakujeme.",
            ["lic_save_err"]       = "Chyba pri ukladaní kľúča:"
        },
        ["en"] = new()
        {
            ["ready"]              = "Ready",
            ["loading"]            = "Loading…",
            ["dlg_select_video"]   = "Select Video File",
            ["dlg_select_output_folder"] = "Select Output Folder",
            ["trim"]               = "Trim Video",
            ["donate"]             = "♥  Support development",
            ["subtitle"]           = "Trim MOV and MP4 videos — frame accurate",
            ["drop_text"]          = "Drop a video file here or click Browse",
            ["change_file"]        = "Change File",
            ["browse_file"]        = "Browse File...",
            ["start_time"]         = "Start Time",
            ["end_time"]           = "End Time",
            ["duration"]           = "Selection Duration",
            ["options"]            = "OPTIONS",
            ["out_format"]         = "Output Format",
            ["out_folder"]         = "Output Folder",
            ["same_src"]           = "Same as source",
            ["fast_trim"]          = "🔒 Fast trim — stream copy, no re-encode",
            ["set_start"]          = "[ Set Start",
            ["set_end"]            = "Set End ]",
            ["preview_seg"]        = "▶ Preview Selection",
            ["fade_in"]            = "🔒 Fade In (s)",
            ["fade_out"]           = "🔒 Fade Out (s)",
            ["no_audio"]           = "🔒 Remove audio track",
            ["speed_label"]        = "🔒 Speed",
            ["quality_label"]      = "🔒 Quality (re-encode)",
            ["pro_section"]        = "🔒 PRO FEATURES",
            ["pro_card_title"]     = "Unlock Pro — one-time $8.99",
            ["pro_feat_1"]         = "✓  Fast trim (stream copy, frame accurate)",
            ["pro_feat_2"]         = "✓  Fade In / Fade Out effects",
            ["pro_feat_3"]         = "✓  Remove audio track from video",
            ["pro_feat_4"]         = "✓  Video speed change (0.25× – 2×)",
            ["pro_feat_5"]         = "✓  Re-encode quality control (10–100%)",
            ["buy_pro"]            = "Buy Pro — $8.99",
            ["have_key"]           = "I have a license key",
            ["pro_active_title"]   = "Video Trimmer Pro — Activated",
            ["pro_active_sub"]     = "Fast trim · Fade effects · Speed · Quality",
            ["manage_lic"]         = "Deactivate",
            ["deact_title"]        = "Deactivate license",
            ["deact_confirm"]      = "Do you really want to deactivate your license?",
            ["update_msg"]         = "New version {0} available —",
            ["update_download"]    = "Download update →",
            ["trimming"]           = "Trimming...",
            ["cancel"]             = "Cancel",
            ["cancelled"]          = "Cancelled",
            ["done"]               = "Done ✓",
            ["pick_folder"]        = "📁 Save to...",
            ["open_output"]        = "Open output",
            ["err_start"]          = "Invalid start time",
            ["err_end"]            = "Invalid end time",
            ["err_range"]          = "End must be after start",
            ["err_ffmpeg"]         = "FFmpeg not found. Please install via the official installer.",
            ["lic_title"]          = "Unlock Pro",
            ["lic_sub"]            = "Purchased a license? Paste your key below.",
            ["lic_buy"]            = "Buy Pro →",
            ["lic_or"]             = "— or enter an existing key —",
            ["lic_activate"]       = "Activate",
            ["lic_cancel"]         = "Cancel",
            ["lic_invalid"]        = "❌ Invalid license key.",
            ["lic_success"]        = "Pro unlocked! Thank you.",
            ["lic_save_err"]       = "Error saving key:"
        },
        ["cz"] = new()
        {
            ["ready"]              = "Připraveno",
            ["loading"]            = "Načítávám…",
            ["dlg_select_video"]   = "Vybrat video soubor",
            ["dlg_select_output_folder"] = "Vybrat výstupní složku",
            ["trim"]               = "Oříznout video",
            ["donate"]             = "♥  Podpořte vývoj",
            ["subtitle"]           = "Ořezání MOV a MP4 — přesné na snímek",
            ["drop_text"]          = "Přetáhněte video sem nebo klikněte Procházet",
            ["change_file"]        = "Změnit soubor",
            ["browse_file"]        = "Procházet...",
            ["start_time"]         = "Začátek",
            ["end_time"]           = "Konec",
            ["duration"]           = "Délka výběru",
            ["options"]            = "NASTAVENÍ",
            ["out_format"]         = "Výstupní formát",
            ["out_folder"]         = "Výstupní složka",
            ["same_src"]           = "Stejné jako zdroj",
            ["fast_trim"]          = "🔒 Rychlé ořezání — kopírování streamu, bez překódování",
            ["set_start"]          = "[ Nastavit začátek",
            ["set_end"]            = "Nastavit konec ]",
            ["preview_seg"]        = "▶ Přehrát výběr",
            ["fade_in"]            = "🔒 Fade In (s)",
            ["fade_out"]           = "🔒 Fade Out (s)",
            ["no_audio"]           = "🔒 Odstranit zvukovou stopu",
            ["speed_label"]        = "🔒 Rychlost",
            ["quality_label"]      = "🔒 Kvalita (překódování)",
            ["pro_section"]        = "🔒 PRO FUNKCE",
            ["pro_card_title"]     = "Odemkni Pro — jednorázově $8.99",
            ["pro_feat_1"]         = "✓  Rychlé ořezání (kopírování streamu, přesné na snímek)",
            ["pro_feat_2"]         = "✓  Fade In / Fade Out efekty",
            ["pro_feat_3"]         = "✓  Odstranit zvukovou stopu z videa",
            ["pro_feat_4"]         = "✓  Změna rychlosti videa (0.25× – 2×)",
            ["pro_feat_5"]         = "✓  Nastavení kvality při překódování (10–100%)",
            ["buy_pro"]            = "Koupit Pro — $8.99",
            ["have_key"]           = "Mám licenční klíč",
            ["pro_active_title"]   = "Video Trimmer Pro — Aktivováno",
            ["pro_active_sub"]     = "Rychlé ořezání · Fade efekty · Rychlost · Kvalita",
            ["manage_lic"]         = "Deaktivovat",
            ["deact_title"]        = "Deaktivovat licenci",
            ["deact_confirm"]      = "Opravdu chcete deaktivovat licenci?",
            ["update_msg"]         = "Dostupná nová verze {0} —",
            ["update_download"]    = "Stáhnout aktualizaci →",
            ["trimming"]           = "Ořezávám...",
            ["cancel"]             = "Zrušit",
            ["cancelled"]          = "Zrušeno",
            ["done"]               = "Hotovo ✓",
            ["pick_folder"]        = "📁 Uložit do...",
            ["open_output"]        = "Otevřít výstup",
            ["err_start"]          = "Neplatný čas začátku",
            ["err_end"]            = "Neplatný čas konce",
            ["err_range"]          = "Konec musí být po začátku",
            ["err_ffmpeg"]         = "FFmpeg nenalezen. Nainstalujte přes oficiální instalátor.",
            ["lic_title"]          = "Odemknout Pro",
            ["lic_sub"]            = "Zakoupili jste licenci? Vložte klíč níže.",
            ["lic_buy"]            = "Koupit Pro →",
            ["lic_or"]             = "— nebo zadejte existující klíč —",
            ["lic_activate"]       = "Aktivovat",
            ["lic_cancel"]         = "Zrušit",
            ["lic_invalid"]        = "❌ Neplatný licenční klíč.",
            ["lic_success"]        = "Pro odemknuto! Děkujeme.",
            ["lic_save_err"]       = "Chyba při ukládání klíče:"
        },
        ["de"] = new()
        {
            ["ready"]              = "Bereit",
            ["loading"]            = "Wird geladen…",
            ["dlg_select_video"]   = "Videodatei auswählen",
            ["dlg_select_output_folder"] = "Ausgabeordner auswählen",
            ["trim"]               = "Video zuschneiden",
            ["donate"]             = "♥  Entwicklung unterstützen",
            ["subtitle"]           = "MOV und MP4 zuschneiden — bildgenau",
            ["drop_text"]          = "Videodatei hier ablegen oder Durchsuchen klicken",
            ["change_file"]        = "Datei ändern",
            ["browse_file"]        = "Durchsuchen...",
            ["start_time"]         = "Startzeit",
            ["end_time"]           = "Endzeit",
            ["duration"]           = "Auswahldauer",
            ["options"]            = "OPTIONEN",
            ["out_format"]         = "Ausgabeformat",
            ["out_folder"]         = "Ausgabeordner",
            ["same_src"]           = "Gleich wie Quelle",
            ["fast_trim"]          = "🔒 Schnelles Zuschneiden — Stream kopieren, kein Neu-Enkodieren",
            ["set_start"]          = "[ Startpunkt setzen",
            ["set_end"]            = "Endpunkt setzen ]",
            ["preview_seg"]        = "▶ Auswahl abspielen",
            ["fade_in"]            = "🔒 Einblenden (s)",
            ["fade_out"]           = "🔒 Ausblenden (s)",
            ["no_audio"]           = "🔒 Audiospur entfernen",
            ["speed_label"]        = "🔒 Geschwindigkeit",
            ["quality_label"]      = "🔒 Qualität (Neu-Enkodieren)",
            ["pro_section"]        = "🔒 PRO-FUNKTIONEN",
            ["pro_card_title"]     = "Pro freischalten — einmalig $8.99",
            ["pro_feat_1"]         = "✓  Schnelles Zuschneiden (Stream-Kopie, bildgenau)",
            ["pro_feat_2"]         = "✓  Fade In / Fade Out Effekte",
            ["pro_feat_3"]         = "✓  Audiospur aus Video entfernen",
            ["pro_feat_4"]         = "✓  Videowiedergabegeschwindigkeit (0.25× – 2×)",
            ["pro_feat_5"]         = "✓  Qualitätsstufe beim Neu-Enkodieren (10–100%)",
            ["buy_pro"]            = "Pro kaufen — $8.99",
            ["have_key"]           = "Ich habe einen Lizenzschlüssel",
            ["pro_active_title"]   = "Video Trimmer Pro — Aktiviert",
            ["pro_active_sub"]     = "Schnelles Zuschneiden · Fade-Effekte · Geschwindigkeit · Qualität",
            ["manage_lic"]         = "Deaktivieren",
            ["deact_title"]        = "Lizenz deaktivieren",
            ["deact_confirm"]      = "Möchten Sie die Lizenz wirklich deaktivieren?",
            ["update_msg"]         = "Neue Version {0} verfügbar —",
            ["update_download"]    = "Aktualisierung herunterladen →",
            ["trimming"]           = "Wird zugeschnitten...",
            ["cancel"]             = "Abbrechen",
            ["cancelled"]          = "Abgebrochen",
            ["done"]               = "Fertig ✓",
            ["pick_folder"]        = "📁 Speichern in...",
            ["open_output"]        = "Ausgabe öffnen",
            ["err_start"]          = "Ungültige Startzeit",
            ["err_end"]            = "Ungültige Endzeit",
            ["err_range"]          = "Ende muss nach Anfang liegen",
            ["err_ffmpeg"]         = "FFmpeg nicht gefunden. Bitte über den Installer installieren.",
            ["lic_title"]          = "Pro freischalten",
            ["lic_sub"]            = "Lizenz gekauft? Schlüssel unten eingeben.",
            ["lic_buy"]            = "Pro kaufen →",
            ["lic_or"]             = "— oder vorhandenen Schlüssel eingeben —",
            ["lic_activate"]       = "Aktivieren",
            ["lic_cancel"]         = "Abbrechen",
            ["lic_invalid"]        = "❌ Ungültiger Lizenzschlüssel.",
            ["lic_success"]        = "Pro freigeschaltet! Vielen Dank.",
            ["lic_save_err"]       = "Fehler beim Speichern des Schlüssels:"
        },
    };

    /// <summary>
    /// Looks up a UI string in two stages: first the table for _lang, then the English table, and
    /// if neither has the key the key itself is returned. For example, a key missing everywhere
    /// shows up as its raw name instead of throwing.
    /// </summary>
    private string T(string key)
    {
        // Either an unknown _lang or a key missing from that language's table sends the lookup to
        // English.
        if (!TR.TryGetValue(_lang, out var d) || !d.TryGetValue(key, out var text))
            return TR["en"].TryGetValue(key, out var en) ? en : key;
        return text;
    }

    /// <summary>
    /// Used for controls that are locked in the free version. When pro is true, every lock symbol
    /// followed by a space is removed, so "🔒 Fade In (s)" becomes "Fade In (s)". When pro is false
    /// the text keeps the lock.
    /// </summary>
    private string ProText(string key, bool pro) => pro ? T(key).Replace("🔒 ", "") : T(key);

    /// <summary>
    /// Loaded by LoadSettings, flipped by the theme button and read by ApplyTheme to pick the
    /// resource dictionary.
    /// </summary>
    private bool _isDark;
    /// <summary>
    /// An empty string means no video is loaded; most playback and timeline handlers return early
    /// in that case. ExtractThumbnailsAsync compares against it to notice that a newer file
    /// replaced the one it started with.
    /// </summary>
    private string _inputPath = "";
    private TimeSpan _videoDuration;
    /// <summary>
    /// True only while BtnConvert_Click is running an ffmpeg job, so a second click cannot start a
    /// parallel conversion.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Exists only for the duration of one conversion and is disposed and set to null in its
    /// finally block, which is why the cancel and closing handlers use the null-conditional call.
    /// </summary>
    private System.Threading.CancellationTokenSource _cts;
    /// <summary>
    /// Tracks whether playback should be running, since the handlers here toggle Play/Pause
    /// themselves. A timeline drag pauses the player but leaves this true, so releasing the mouse
    /// resumes playback.
    /// </summary>
    private bool _isPlaying;
    /// <summary>
    /// Set between mouse down and up on the timeline. While set, PosTimer_Tick stops writing the
    /// position so it does not fight the pointer.
    /// </summary>
    private bool _isDraggingCanvas;
    /// <summary>
    /// Refreshes the position label and cursor while playing; started and stopped together with
    /// _isPlaying.
    /// </summary>
    private readonly DispatcherTimer _posTimer;
    /// <summary>
    /// End time of the segment preview. PreviewTimer_Tick pauses playback once the player reaches
    /// it.
    /// </summary>
    private TimeSpan _previewEnd;
    /// <summary>
    /// Runs only during a segment preview; any manual play/pause, seek or new file stops it.
    /// </summary>
    private readonly DispatcherTimer _previewTimer;
    private string _licensePath = "";
    /// <summary>
    /// An empty value means output goes next to the source file. It is set by the folder dialog and
    /// also by the save-file dialog.
    /// </summary>
    private string _outFolder = "";
    /// <summary>
    /// Exact output file chosen in the save dialog. It takes precedence over _outFolder and is
    /// cleared when a new file loads or a folder-only choice is made.
    /// </summary>
    private string _customOutputPath = "";
    /// <summary>
    /// Set only after a successful conversion; the open-output button selects this file in
    /// Explorer.
    /// </summary>
    private string _lastOutputPath = "";
    /// <summary>
    /// Null until an update banner has been shown. ApplyLanguage uses it to re-render the banner
    /// text in a newly chosen language.
    /// </summary>
    private string _updateVersion;
    /// <summary>
    /// Keeps ShowUpdateBanner from running twice; HideUpdateBanner resets it.
    /// </summary>
    private bool _bannerShown;
    /// <summary>
    /// Default before the constructor replaces it with the saved or system-derived language.
    /// </summary>
    private string _lang = "sk";
    /// <summary>
    /// One shared client for the update check; with the 8-second timeout a slow or unreachable
    /// server just ends in the swallowed exception.
    /// </summary>
    private static readonly System.Net.Http.HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(8) };

    /// <summary>
    /// The constructor's call order matters: the language is set first, the theme is merged before
    /// UpdateProUI sets theme resource references, and the update check runs last without being
    /// awaited.
    /// </summary>
    public MainWindow()
    {
        // Set before InitializeComponent so that T already returns the chosen language for any
        // handler that runs while or after the controls are built.
        _lang = LoadLanguage();
        // Builds the named controls. The null checks in UpdateDuration, UpdateProUI,
        // UpdateTimelineCanvas and the slider handlers cover handlers that fire while the tree is
        // still partly built.
        InitializeComponent();
        _licensePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            AppDataDir, LicenseName);

        // The 200 ms interval sets how often the position label and cursor move during normal
        // playback.
        _posTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        _posTimer.Tick += PosTimer_Tick;
        // Polls the preview end every 50 ms, so a preview can play roughly one interval past its
        // end before it is snapped back.
        _previewTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        _previewTimer.Tick += PreviewTimer_Tick;

        // LoadSettings must run before ApplyTheme because it sets _isDark, which ApplyTheme reads
        // to choose Dark or Light.
        LoadSettings();
        ApplyTheme();
        // Points FFMpegCore at the folder that holds the ffmpeg.exe found by GetFfmpegPath, so
        // conversions use the same binary as the thumbnail processes.
        FindFfmpegDir();
        // ApplyLanguage below calls UpdateProUI again. This earlier call sets the pro/free
        // visibility and enabled state right after the theme resources exist.
        UpdateProUI();
        ApplyLanguage();
        // Not awaited: the check runs in the background while the window opens, and any failure is
        // caught inside it.
        CheckForUpdateAsync();
    }

    /// <summary>
    /// If no ffmpeg.exe is found, FFMpegCore keeps its default configuration; conversion is still
    /// blocked later by the FfmpegAvailable check.
    /// </summary>
    private void FindFfmpegDir()
    {
        var path = GetFfmpegPath();
        if (path != null)
            GlobalFFOptions.Configure(new FFOptions { BinaryFolder = Path.GetDirectoryName(path)! });
    }

    /// <summary>
    /// Checks the file system again on every call, so an ffmpeg.exe installed while the app is
    /// running is picked up on the next conversion.
    /// </summary>
    private bool FfmpegAvailable() => GetFfmpegPath() != null;

    // ── Drop / Browse ──────────────────────────────────────────────────

    private void BtnBrowse_Click(object sender, RoutedEventArgs e) => PickFile();

    /// <summary>
    /// Offers common video extensions plus an all-files option. The chosen path goes straight to
    /// LoadFile, and MediaPlayer_Failed reports files the player cannot open.
    /// </summary>
    private void PickFile()
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = T("dlg_select_video"),
            Filter = "Video Files|*.mp4;*.mov;*.mkv;*.avi;*.wmv;*.m4v|All Files|*.*",
        };
        // Cancelling the dialog leaves the current video and selection untouched.
        if (dlg.ShowDialog() != true) return;
        LoadFile(dlg.FileName);
    }

    /// <summary>
    /// Accepts only file-drop data and loads just the first file when several are dropped. No
    /// extension check is made here.
    /// </summary>
    private void Window_Drop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
        // The FileDrop format yields an array of full paths.
        var files = (string[])e.Data.GetData(DataFormats.FileDrop);
        if (files.Length > 0) LoadFile(files[0]);
    }

    /// <summary>
    /// Shows the copy cursor only when files are dragged over the window, so other drag data is
    /// refused visually.
    /// </summary>
    private void Window_DragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        // Marking the event handled stops other handlers from overwriting the chosen effect.
        e.Handled = true;
    }

    /// <summary>
    /// Resets the playback state and the timeline for a new file and shows the editing panels.
    /// Duration, the range boxes and the Convert button are only filled or enabled once
    /// MediaPlayer_Opened fires.
    /// </summary>
    private void LoadFile(string path)
    {
        _inputPath = path;
        _previewTimer.Stop();
        _posTimer.Stop();
        _isPlaying = false;
        btnPlay.Content = "▶";
        // The null-conditional call covers the canvas not existing yet. Old thumbnails are removed
        // so the previous video's frames are not shown over the new one.
        thumbsCanvas?.Children.Clear();

        dropZone.Visibility = Visibility.Collapsed;
        videoPanel.Visibility = Visibility.Visible;
        timelinePanel.Visibility = Visibility.Visible;
        lblPosition.Visibility = Visibility.Visible;
        lblFileName.Text = Path.GetFileName(path);
        lblFileInfo.Text = T("loading");
        // Stays disabled until the media opens successfully, so an unreadable file cannot be
        // converted.
        btnConvert.IsEnabled = false;
        // A custom output path names a file derived from the previous input, so it is dropped. The
        // folder it lived in stays as _outFolder and is shown on the button.
        if (!string.IsNullOrEmpty(_customOutputPath))
        {
            _customOutputPath = "";
            btnPickFolder.Content = "📁 " + Path.GetFileName(_outFolder);
        }

        // Needs an absolute path for UriKind.Absolute; dialog and drop paths are absolute.
        mediaPlayer.Source = new Uri(path, UriKind.Absolute);
        // Playback starts so the media is opened; MediaPlayer_Opened pauses it again immediately.
        mediaPlayer.Play();
    }

    // ── Media events ───────────────────────────────────────────────────

    private void MediaPlayer_Opened(object sender, RoutedEventArgs e)
    {
        // When the media reports no time span, duration stays zero. That disables timeline mapping
        // in TimeToX and XToTime and skips thumbnail extraction.
        _videoDuration = mediaPlayer.NaturalDuration.HasTimeSpan
            ? mediaPlayer.NaturalDuration.TimeSpan
            : TimeSpan.Zero;

        mediaPlayer.Pause();
        _isPlaying = false;
        btnPlay.Content = "▶";

        var fileSize = new FileInfo(_inputPath).Length;
        // FormatDuration gives "m:ss" under an hour and "h:mm:ss" from one hour up: 95 s shows as
        // "1:35" and 3725 s as "1:02:05".
        lblFileInfo.Text = $"{FormatDuration(_videoDuration)} · {FormatSize(fileSize)}";
        lblPosition.Text = "0:00:00";

        // The default selection is the whole video. For example, a 1 h 5 min 30 s video gets
        // "00:00:00" to "01:05:30", and setting these texts also raises Time_Changed.
        txtStart.Text = "00:00:00";
        txtEnd.Text = _videoDuration.ToString(@"hh\:mm\:ss");

        // Enabled here, after the duration is known, because conversion parses the boxes that were
        // just filled.
        btnConvert.IsEnabled = true;
        UpdateDuration();
        UpdateTimelineCanvas();

        // Not awaited so the window stays responsive. The extractor itself checks that _inputPath
        // still matches before drawing.
        ExtractThumbnailsAsync(_inputPath, _videoDuration);
    }

    /// <summary>
    /// Shows the player's error message in the file info line and keeps Convert disabled so the
    /// failed file cannot be trimmed.
    /// </summary>
    private void MediaPlayer_Failed(object sender, ExceptionRoutedEventArgs e)
    {
        lblFileInfo.Text = $"Chyba: {e.ErrorException?.Message ?? "Neznáma chyba"}";
        btnConvert.IsEnabled = false;
    }

    /// <summary>
    /// At the natural end, playback state, both timers and the button icon are reset, and the
    /// position rewinds to the start for the next play.
    /// </summary>
    private void MediaPlayer_Ended(object sender, RoutedEventArgs e)
    {
        _previewTimer.Stop();
        _isPlaying = false;
        _posTimer.Stop();
        btnPlay.Content = "▶";
        mediaPlayer.Position = TimeSpan.Zero;
        UpdateTimelineCanvas();
    }

    // ── Play/Pause ─────────────────────────────────────────────────────

    private void BtnPlay_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing until a file has been loaded.
        if (string.IsNullOrEmpty(_inputPath)) return;

        // Any manual play or pause cancels a running segment preview, so later playback is no
        // longer stopped at the end marker.
        _previewTimer.Stop();

        if (_isPlaying)
        {
            mediaPlayer.Pause();
            _isPlaying = false;
            _posTimer.Stop();
            btnPlay.Content = "▶";
        }
        else
        {
            mediaPlayer.Play();
            _isPlaying = true;
            _posTimer.Start();
            btnPlay.Content = "⏸";
        }
    }

    /// <summary>
    /// Skipped while the user drags on the timeline or when paused, so the timer never overwrites a
    /// position the pointer just set.
    /// </summary>
    private void PosTimer_Tick(object sender, EventArgs e)
    {
        if (_isDraggingCanvas || !_isPlaying) return;
        lblPosition.Text = FormatDuration(mediaPlayer.Position);
        UpdateTimelineCanvas();
    }

    // ── Preview segment ────────────────────────────────────────────────

    private void BtnPreviewSeg_Click(object sender, RoutedEventArgs e)
    {
        // Plays only the selected range. Start and end must parse in exact hh:mm:ss form and end
        // must be after start; otherwise the click is ignored without a message.
        if (string.IsNullOrEmpty(_inputPath)) return;
        if (!TimeSpan.TryParseExact(txtStart.Text, @"hh\:mm\:ss", null, out var start)) return;
        if (!TimeSpan.TryParseExact(txtEnd.Text, @"hh\:mm\:ss", null, out var end)) return;
        if (end <= start) return;

        _previewTimer.Stop();
        // Stored before playback starts so the first PreviewTimer_Tick already compares against
        // the new end.
        _previewEnd = end;

        mediaPlayer.Position = start;
        mediaPlayer.Play();
        _isPlaying = true;
        _posTimer.Start();
        btnPlay.Content = "⏸";

        // Started last, after the seek and Play, so the first check does not see a stale position
        // past the end.
        _previewTimer.Start();
    }

    /// <summary>
    /// When the position reaches or passes the end, playback pauses and is set back exactly to
    /// _previewEnd, because it can overshoot by up to one 50 ms tick.
    /// </summary>
    private void PreviewTimer_Tick(object sender, EventArgs e)
    {
        if (mediaPlayer.Position >= _previewEnd)
        {
            _previewTimer.Stop();
            mediaPlayer.Pause();
            mediaPlayer.Position = _previewEnd;
            _isPlaying = false;
            _posTimer.Stop();
            btnPlay.Content = "▶";
            UpdateTimelineCanvas();
        }
    }

    // ── Timeline canvas interactions ───────────────────────────────────

    private void Timeline_CanvasDown(object sender, MouseButtonEventArgs e)
    {
        // Ignored without a video or with unknown duration, since XToTime would map every point to
        // zero.
        if (string.IsNullOrEmpty(_inputPath) || _videoDuration.TotalSeconds <= 0) return;

        // Starts a scrub; PosTimer_Tick stays silent until Timeline_CanvasUp or
        // Timeline_CanvasLeave clears the flag.
        _isDraggingCanvas = true;
        _previewTimer.Stop();
        // Capturing the mouse keeps Move and Up events arriving at the canvas while the button is
        // held, even outside its bounds.
        timelineCanvas.CaptureMouse();
        double t = XToTime(e.GetPosition(timelineCanvas).X);
        mediaPlayer.Position = TimeSpan.FromSeconds(t);
        // Pauses the player during the scrub but leaves _isPlaying true, so mouse-up resumes
        // playback.
        if (_isPlaying) mediaPlayer.Pause();
        lblPosition.Text = FormatDuration(TimeSpan.FromSeconds(t));
        UpdateTimelineCanvas();
    }

    /// <summary>
    /// The hover label follows the pointer even without a drag. Its x is capped at width minus 62
    /// so it stays inside the canvas near the right edge.
    /// </summary>
    private void Timeline_CanvasMove(object sender, MouseEventArgs e)
    {
        double x = e.GetPosition(timelineCanvas).X;
        double t = XToTime(x);
        cursorLabelText.Text = FormatDuration(TimeSpan.FromSeconds(t));
        Canvas.SetLeft(cursorLabel, Math.Min(x + 4, timelineCanvas.ActualWidth - 62));

        // Below this point the code runs only during a drag, when the player seeks on every move.
        if (!_isDraggingCanvas) return;
        mediaPlayer.Position = TimeSpan.FromSeconds(t);
        lblPosition.Text = FormatDuration(TimeSpan.FromSeconds(t));
        UpdateTimelineCanvas();
    }

    /// <summary>
    /// Ends a drag, releases capture, resumes playback if it was running before the drag, and
    /// redraws.
    /// </summary>
    private void Timeline_CanvasUp(object sender, MouseButtonEventArgs e)
    {
        if (!_isDraggingCanvas) return;
        _isDraggingCanvas = false;
        timelineCanvas.ReleaseMouseCapture();
        if (_isPlaying) mediaPlayer.Play();
        UpdateTimelineCanvas();
    }

    /// <summary>
    /// Ends a drag the same way as mouse-up when the pointer leaves the canvas, but does not
    /// redraw.
    /// </summary>
    private void Timeline_CanvasLeave(object sender, MouseEventArgs e)
    {
        if (!_isDraggingCanvas) return;
        _isDraggingCanvas = false;
        timelineCanvas.ReleaseMouseCapture();
        if (_isPlaying) mediaPlayer.Play();
    }

    /// <summary>
    /// Overlays and thumbnail slots depend on ActualWidth and ActualHeight, so both are recomputed
    /// whenever the canvas is resized.
    /// </summary>
    private void Timeline_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateTimelineCanvas();
        // LayoutThumbnails repositions existing images rather than extracting them again.
        if (thumbsCanvas.Children.Count > 0) LayoutThumbnails();
    }

    /// <summary>
    /// Maps seconds linearly onto the canvas width: on a 600 px canvas for a 120 s video, 30 s
    /// lands at x = 150. It returns 0 before layout or without a duration, and its result is not
    /// clamped.
    /// </summary>
    private double TimeToX(double seconds)
    {
        double w = timelineCanvas.ActualWidth;
        return (w <= 0 || _videoDuration.TotalSeconds <= 0) ? 0 : seconds / _videoDuration.TotalSeconds * w;
    }

    /// <summary>
    /// Inverse of TimeToX, clamped to the video length. On a 600 px canvas for 120 s, x = 150 gives
    /// 30 s, x = −20 gives 0 and x = 700 gives 120.
    /// </summary>
    private double XToTime(double x)
    {
        double w = timelineCanvas.ActualWidth;
        return (w <= 0 || _videoDuration.TotalSeconds <= 0) ? 0
            : Math.Clamp(x / w * _videoDuration.TotalSeconds, 0, _videoDuration.TotalSeconds);
    }

    /// <summary>
    /// Redraws the overlays, brackets and cursor from the range text boxes and the player's current
    /// position. It returns until the canvas exists and has a non-zero size.
    /// </summary>
    private void UpdateTimelineCanvas()
    {
        if (timelineCanvas == null) return;

        double cw = timelineCanvas.ActualWidth;
        double ch = timelineCanvas.ActualHeight;
        if (cw <= 0 || ch <= 0) return;

        // Stripes
        rcStripeT.Width = cw;
        rcStripeB.Width = cw;
        // The bottom stripe sits 7 px above the canvas bottom; together with the top stripe this
        // accounts for the 14 px removed from the thumbnail height.
        Canvas.SetTop(rcStripeB, ch - 7);

        // Markers
        bool hasStart = TimeSpan.TryParseExact(txtStart.Text, @"hh\:mm\:ss", null, out var startTime);
        bool hasEnd = TimeSpan.TryParseExact(txtEnd.Text, @"hh\:mm\:ss", null, out var endTime);
        double startX = hasStart ? TimeToX(startTime.TotalSeconds) : 0;
        // An unparseable start box draws the start at the left edge, and an unparseable end box
        // draws the end at the right edge.
        double endX = hasEnd ? TimeToX(endTime.TotalSeconds) : cw;

        // Overlays
        selOverlayL.Height = ch;
        // The left overlay covers from 0 to the start marker. Max keeps the width from going
        // negative.
        selOverlayL.Width = Math.Max(0, startX);
        Canvas.SetLeft(selOverlayL, 0);
        selOverlayR.Height = ch;
        // The right overlay covers from the end marker to the right edge. For example, cw = 600
        // and endX = 450 give a 150 px overlay at x = 450, and an end past the canvas gives width
        // 0.
        selOverlayR.Width = Math.Max(0, cw - endX);
        Canvas.SetLeft(selOverlayR, endX);

        // Brackets
        startBracket.Height = ch;
        Canvas.SetLeft(startBracket, startX);
        endBracket.Height = ch;
        // The end bracket is drawn 3 px to the left of the end position so it stays visible at the
        // right edge. For example, endX = 600 places it at 597.
        Canvas.SetLeft(endBracket, Math.Max(0, endX - 3));

        // Cursor
        double curX = TimeToX(mediaPlayer.Position.TotalSeconds);
        posCursor.Height = ch;
        Canvas.SetLeft(posCursor, curX);
        cursorLabelText.Text = FormatDuration(mediaPlayer.Position);
        // Keeps the cursor label between x = 0 and 60 px short of the right edge.
        Canvas.SetLeft(cursorLabel, Math.Max(0, Math.Min(curX + 4, cw - 60)));
        // Centres the label vertically, assuming a label about 18 px tall.
        Canvas.SetTop(cursorLabel, (ch - 18) / 2);
    }

    /// <summary>
    /// Re-positions existing thumbnail images after a resize. Each image's Tag holds its slot
    /// index, so a frame that failed to extract leaves a gap in its own slot instead of shifting
    /// the others. For example, a 700 px width gives 50 px slots and the image tagged 3 goes to x =
    /// 150.
    /// </summary>
    private void LayoutThumbnails()
    {
        double w = timelineCanvas.ActualWidth;
        // Leaves room for the two 7 px stripes, and at least 1 px of height.
        double h = Math.Max(1, timelineCanvas.ActualHeight - 14);
        int count = thumbsCanvas.Children.Count;
        if (count == 0 || w <= 0) return;

        double slotW = w / ThumbnailSlots;
        for (int i = 0; i < count; i++)
        {
            if (thumbsCanvas.Children[i] is Image img)
            {
                img.Width = slotW;
                img.Height = h;
                // The cast relies on ExtractThumbnailsAsync storing the slot index as an int Tag.
                Canvas.SetLeft(img, (int)img.Tag * slotW);
            }
        }
        thumbsCanvas.Width = w;
        thumbsCanvas.Height = h;
    }

    // ── Thumbnail helpers ──────────────────────────────────────────────

    private string? GetFfmpegPath()
    {
        // The application folder is searched first; the per-user application-data folder is
        // checked only when no ffmpeg.exe sits next to the executable. It returns null when
        // neither exists.
        var localPath = Path.Combine(AppContext.BaseDirectory, "ffmpeg.exe");
        if (File.Exists(localPath))
            return localPath;
        var appDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            AppDataDir, "ffmpeg.exe");
        return File.Exists(appDataPath) ? appDataPath : null;
    }

    /// <summary>
    /// Runs one ffmpeg process per slot, waits for all of them, decodes the JPEG files into frozen
    /// bitmaps, then places them on the thumbnail canvas on the UI thread. It exits quietly without
    /// ffmpeg or a duration, and every error is swallowed, so thumbnails are purely decorative.
    /// </summary>
    private async Task ExtractThumbnailsAsync(string videoPath, TimeSpan duration)
    {
        var ff = GetFfmpegPath();
        if (ff == null || duration.TotalSeconds <= 0) return;
        double total = duration.TotalSeconds;
        // A per-call folder named with the first 8 hex digits of a new GUID, so overlapping runs
        // for different files never share output files.
        string tempDir = Path.Combine(Path.GetTempPath(), "vimt_" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(tempDir);

        try
        {
            // Extract 14 frames in parallel using separate ffmpeg processes per frame
            const int count = ThumbnailSlots;
            var tasks = new System.Collections.Generic.List<Task>();
            for (int i = 0; i < count; i++)
            {
                // Each frame is taken from the middle of its slot. With a 140 s video and 14
                // slots, slot 0 seeks to 5 s and slot 13 to 135 s.
                double seekSec = (i + 0.5) * total / count;
                string outFile = Path.Combine(tempDir, $"t{i + 1}.jpg");
                tasks.Add(ExtractSingleFrame(ff, videoPath, seekSec, outFile));
            }
            // All the ffmpeg processes run at the same time; the decode step starts only after
            // every one has exited.
            await Task.WhenAll(tasks);

            // Decode JPEG bytes into frozen BitmapImage objects
            var bitmaps = new System.Collections.Generic.List<(int idx, System.Windows.Media.Imaging.BitmapImage bmp)>();
            // Slots with no output file are skipped, and a file that fails to decode is dropped on
            // its own without stopping the rest.
            for (int i = 0; i < count; i++)
            {
                string file = Path.Combine(tempDir, $"t{i + 1}.jpg");
                if (!File.Exists(file)) continue;
                try
                {
                    var bmp = new System.Windows.Media.Imaging.BitmapImage();
                    using var ms = new MemoryStream(File.ReadAllBytes(file));
                    bmp.BeginInit();
                    // OnLoad makes EndInit read the whole stream at once, so the MemoryStream can
                    // be disposed at the end of the iteration. Freeze makes the bitmap immutable
                    // and usable from any thread.
                    bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bmp.StreamSource = ms;
                    bmp.EndInit();
                    bmp.Freeze();
                    bitmaps.Add((i, bmp));
                }
                catch { }
            }

            // If no frame decoded, the canvas stays as LoadFile left it, cleared.
            if (bitmaps.Count == 0) return;

            // Canvas changes are made through the Dispatcher because WPF elements may only be
            // touched on their owning thread.
            await Dispatcher.InvokeAsync(() =>
            {
                if (videoPath != _inputPath) return; // another video was loaded meanwhile
                // The stale check compares path strings only, so reloading the same file lets an
                // earlier run still replace the thumbnails.
                thumbsCanvas.Children.Clear();
                double cw = Math.Max(1, timelineCanvas.ActualWidth);
                // The same 14 px reduction as LayoutThumbnails, so the first layout and later
                // resizes agree.
                double ch = Math.Max(1, timelineCanvas.ActualHeight - 14);
                double slotW = cw / count;

                foreach (var (idx, bmp) in bitmaps)
                {
                    // UniformToFill crops each frame to fill its slot, and Tag keeps the slot
                    // index that LayoutThumbnails later reads back.
                    var img = new Image
                    {
                        Source = bmp,
                        Width = slotW,
                        Height = ch,
                        Stretch = Stretch.UniformToFill,
                        Tag = idx,
                    };
                    RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.Linear);
                    Canvas.SetLeft(img, idx * slotW);
                    thumbsCanvas.Children.Add(img);
                }

                thumbsCanvas.Width = cw;
                thumbsCanvas.Height = ch;
                // Redrawn so the overlays and cursor are positioned over the freshly added images.
                UpdateTimelineCanvas();
            });
        }
        catch { }
        finally
        {
            // The temporary folder is deleted about a minute later on a background continuation
            // that is not awaited; any failure to delete is ignored.
            _ = Task.Delay(60000).ContinueWith(_ => { try { Directory.Delete(tempDir, true); } catch { } });
        }
    }

    /// <summary>
    /// Starts ffmpeg to write one JPEG at the given time and waits for it to exit. -ss before -i
    /// seeks in the input, the scale filter makes the frame 120 px tall with an even,
    /// aspect-preserving width, -q:v 3 sets JPEG quality and -y overwrites. Any failure just leaves
    /// no file for that slot.
    /// </summary>
    private static async Task ExtractSingleFrame(string ff, string videoPath, double seekSec, string outFile)
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = ff,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            // The seek time uses the invariant culture so the decimal separator is always a dot:
            // 12.5 becomes "12.500". ArgumentList passes each item as its own argument, so paths
            // containing spaces stay intact.
            foreach (var a in new[] { "-y", "-ss", seekSec.ToString("F3", System.Globalization.CultureInfo.InvariantCulture),
                "-i", videoPath, "-vf", "scale=-2:120:flags=fast_bilinear",
                "-frames:v", "1", "-q:v", "3", outFile })
                psi.ArgumentList.Add(a);
            using var proc = Process.Start(psi)!;
            // Standard error is read while the process runs so a full pipe cannot block ffmpeg
            // before it exits; the read is awaited after exit.
            var stderrTask = proc.StandardError.ReadToEndAsync();
            await proc.WaitForExitAsync();
            await stderrTask;
        }
        catch { }
    }

    // ── Time controls ──────────────────────────────────────────────────

    private void BtnSetStart_Click(object sender, RoutedEventArgs e)
    {
        // The hh:mm:ss format has no fraction, so the marker is truncated to whole seconds: a
        // position of 1 min 2.8 s becomes "00:01:02".
        txtStart.Text = mediaPlayer.Position.ToString(@"hh\:mm\:ss");
    }

    private void BtnSetEnd_Click(object sender, RoutedEventArgs e)
    {
        txtEnd.Text = mediaPlayer.Position.ToString(@"hh\:mm\:ss");
    }

    /// <summary>
    /// Every edit of either box recomputes the length label and redraws the timeline.
    /// </summary>
    private void Time_Changed(object sender, TextChangedEventArgs e) => UpdateDuration();

    /// <summary>
    /// Shows the selection length and the range summary. For example, start 00:01:10 and end
    /// 00:02:05 give "00:00:55" and "00:01:10  –  00:02:05   (0:55)". An unparseable box or a
    /// non-positive length shows a dash and an empty summary, and in every case the timeline is
    /// redrawn.
    /// </summary>
    private void UpdateDuration()
    {
        // Can run while the controls are still being created, before this label exists.
        if (lblDuration == null) return;
        if (!TimeSpan.TryParseExact(txtStart.Text, @"hh\:mm\:ss", null, out var start)) { lblDuration.Text = "—"; lblRangeInfo.Text = ""; UpdateTimelineCanvas(); return; }
        if (!TimeSpan.TryParseExact(txtEnd.Text, @"hh\:mm\:ss", null, out var end)) { lblDuration.Text = "—"; lblRangeInfo.Text = ""; UpdateTimelineCanvas(); return; }

        var dur = end - start;
        if (dur > TimeSpan.Zero)
        {
            lblDuration.Text = dur.ToString(@"hh\:mm\:ss");
            lblRangeInfo.Text = $"{txtStart.Text}  –  {txtEnd.Text}   ({FormatDuration(dur)})";
        }
        else
        {
            lblDuration.Text = "—";
            lblRangeInfo.Text = "";
        }
        UpdateTimelineCanvas();
    }

    // ── Output folder ───────────────────────────────────────────────────

    private void BtnOutFolder_Click(object sender, MouseButtonEventArgs e)
    {
        // Uses the Windows Forms folder picker. On OK the folder becomes the output location for
        // later conversions.
        using var dlg = new System.Windows.Forms.FolderBrowserDialog();
        dlg.Description = T("dlg_select_output_folder");
        if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
        _outFolder = dlg.SelectedPath;
        lblOutFolder.Text = _outFolder;
        // A folder-only choice drops any exact file picked earlier, so the output name goes back
        // to "<source>_trimmed.<format>".
        _customOutputPath = "";
        btnPickFolder.Content = "📁 " + Path.GetFileName(_outFolder);
    }

    // ── Sliders ────────────────────────────────────────────────────────

    private void FadeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Both labels are refreshed whichever slider moved, showing one decimal place, such as
        // "1.5 s".
        if (lblFadeInVal != null) lblFadeInVal.Text = $"{sliderFadeIn.Value:F1} s";
        if (lblFadeOutVal != null) lblFadeOutVal.Text = $"{sliderFadeOut.Value:F1} s";
    }

    private void QualitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // The quality label shows the slider value truncated to a whole percent.
        if (lblQualityVal != null)
            lblQualityVal.Text = $"{(int)sliderQuality.Value}%";
    }

    /// <summary>
    /// Toggling fast trim re-runs UpdateProUI, which disables the speed, quality and fade controls
    /// that stream copy cannot apply.
    /// </summary>
    private void ChkFast_Changed(object sender, RoutedEventArgs e)
    {
        UpdateProUI();
    }

    // ── Speed / advanced filter helpers ────────────────────────────────

    private double GetSpeed() => comboSpeed.SelectedIndex switch
    {
        0 => 0.25, 1 => 0.5, 2 => 0.75,
        4 => 1.25, 5 => 1.5, 6 => 2.0,
        _ => 1.0
    };

    /// <summary>
    /// Builds the audio tempo filter for a speed factor. 1.0 gives an empty chain and 1.25 gives
    /// "atempo=1.25". A single atempo stage does not go below 0.5, so 0.25 is built as two 0.5
    /// stages whose product is 0.25.
    /// </summary>
    private static string BuildAtempoChain(double speed)
    {
        if (speed == 1.0) return "";
        if (speed == 0.25) return "atempo=0.5,atempo=0.5";
        return "atempo=" + speed.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
    }

    // ── Convert ─────────────────────────────────────────────────────────

    private async void BtnConvert_Click(object sender, RoutedEventArgs e)
    {
        // This is an async void event handler, so exceptions are caught inside it. _isBusy blocks
        // a second click while a job is running.
        if (_isBusy || string.IsNullOrEmpty(_inputPath)) return;

        // The three checks below report problems in the status line before any UI state is
        // changed.
        if (!TimeSpan.TryParseExact(txtStart.Text, @"hh\:mm\:ss", null, out var start))
        { lblStatus.Text = T("err_start"); return; }
        if (!TimeSpan.TryParseExact(txtEnd.Text, @"hh\:mm\:ss", null, out var end))
        { lblStatus.Text = T("err_end"); return; }
        if (end <= start) { lblStatus.Text = T("err_range"); return; }

        // Checked before the busy state is set, so a missing ffmpeg leaves the window fully
        // usable.
        if (!FfmpegAvailable())
        { lblStatus.Text = T("err_ffmpeg"); return; }

        // The format comes from the selected item's Tag and defaults to mp4 when there is no
        // selection or no Tag.
        string format = (comboFormat.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "mp4";

        // Determine output path once and reuse for all encoding paths
        var ext = "." + format;
        var isGif = format == "gif";
        // For example, "clip.mov" exported as mp4 becomes "clip_trimmed.mp4".
        var outName = Path.GetFileNameWithoutExtension(_inputPath) + "_trimmed" + ext;
        // Precedence is custom file, then chosen folder, then the source file's folder. A custom
        // path is used exactly as picked, so changing the format afterwards does not change its
        // extension.
        string outPath = string.IsNullOrEmpty(_customOutputPath)
            ? Path.Combine(
                string.IsNullOrEmpty(_outFolder)
                    ? Path.GetDirectoryName(_inputPath)!
                    : _outFolder,
                outName)
            : _customOutputPath;

        // Snapshot settings before async work
        bool pro = LicenseValidator.IsProUnlocked(_licensePath);
        // Free users always get audio, normal speed, default quality and no fades, whatever the
        // disabled controls show.
        bool noAudio = pro && (chkNoAudio.IsChecked == true);
        double speed = pro ? GetSpeed() : 1.0;
        // Stream copy is used only for a pro license with fast trim on, unchanged speed, and an
        // output format other than gif, webm or avi; every other case re-encodes.
        bool copy = pro
            && chkFast.IsChecked == true
            && speed == 1.0
            && !isGif
            && format != "webm"
            && format != "avi";

        // A fresh token source for each conversion; BtnCancel_Click and Window_Closing cancel
        // through it.
        _cts = new System.Threading.CancellationTokenSource();
        _isBusy = true;
        btnConvert.IsEnabled = false;
        btnCancel.Visibility = Visibility.Visible;
        pbConvert.Visibility = Visibility.Visible;
        lblStatus.Text = T("trimming");

        // Stops preview playback so the UI does not keep playing during the conversion.
        if (_isPlaying)
        {
            mediaPlayer.Pause();
            _isPlaying = false;
            _posTimer.Stop();
            btnPlay.Content = "▶";
        }

        try
        {
            // The selection length in seconds is the time base for clamping the fades and for
            // placing the fade-out.
            var totalSec = (end - start).TotalSeconds;

            // Snapshot values
            double fadeIn = pro ? sliderFadeIn.Value : 0;
            double fadeOut = pro ? sliderFadeOut.Value : 0;
            // Free users always encode at quality 80.
            int quality = pro ? (int)sliderQuality.Value : 80;

            // Clamp fade durations to the selection length
            fadeIn = Math.Max(0, Math.Min(fadeIn, totalSec));
            // The fades are capped so they never overlap. For a 5 s selection with fade-in 3 and
            // fade-out 4, fade-in stays 3 and fade-out becomes min(4, 5 − 3) = 2.
            fadeOut = Math.Max(0, Math.Min(fadeOut, totalSec - fadeIn));

            // GIF path
            if (isGif)
            {
                // The GIF filter chain optionally adds a fade-in and a speed change, then drops to
                // 12 fps at 480 px width and builds a 256-colour palette from one branch of the
                // split to dither the other. The fade-out value is not used on this path.
                var vfGif = new StringBuilder();
                if (fadeIn > 0)
                    vfGif.Append($"fade=t=in:st=0:d={fadeIn.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)},");
                if (speed != 1.0)
                    vfGif.Append($"setpts=PTS/{speed.ToString("F4", System.Globalization.CultureInfo.InvariantCulture)},");
                vfGif.Append("fps=12,scale=480:-1:flags=lanczos,split[s0][s1];[s0]palettegen=max_colors=256[p];[s1][p]paletteuse=dither=bayer");
                // Input seeking limits the decode to the selected range, and -an writes no audio,
                // as GIF has none.
                await FFMpegArguments
                    .FromFileInput(_inputPath, false, o => o.Seek(start).EndSeek(end))
                    .OutputToFile(outPath, overwrite: true, o => o.WithCustomArgument($"-vf \"{vfGif}\" -an -f gif"))
                    .CancellableThrough(_cts.Token)
                    .ProcessAsynchronously();
            }
            else if (copy)
            {
                // Stream copy writes the existing packets between start and end without decoding,
                // so fades, speed and quality have no effect here; only audio removal applies.
                string copyArgs = noAudio ? "-c copy -an" : "-c copy";
                await FFMpegArguments
                    .FromFileInput(_inputPath, false, o => o.Seek(start).EndSeek(end))
                    .OutputToFile(outPath, overwrite: true, o => o.WithCustomArgument(copyArgs))
                    .CancellableThrough(_cts.Token)
                    .ProcessAsynchronously();
            }
            else
            {
                // Video codec based on format
                string videoCodec = format switch
                {
                    "webm" => $"-c:v libvpx-vp9 -crf {Math.Max(18, (int)(18 + (1 - quality/100.0) * 32))} -b:v 0",
                    "avi" => $"-c:v mpeg4 -qscale:v {Math.Max(1, (int)(1 + (1 - quality/100.0) * 30))}",
                    _ => $"-c:v h264_mf -rate_control quality -quality {quality} -scenario archive",  // mp4, mov, mkv
                };

                // Audio codec based on format
                string audioCodec = format == "webm" ? "libopus" : "aac";

                // The video codec string is chosen by format. For webm, the CRF is 18 + (1 −
                // q/100) × 32: q = 100 gives 18, 80 gives 24 and 10 gives 46. For avi, qscale is 1
                // + (1 − q/100) × 30: 100 gives 1, 80 gives 7 and 10 gives 28. mp4, mov and mkv
                // use the h264_mf encoder with the percent passed through as its quality.
                var extraArgs = new StringBuilder(videoCodec);

                // Remove audio if requested
                if (noAudio) extraArgs.Append(" -an");
                else extraArgs.Append($" -c:a {audioCodec}");

                // Video filters: fade + speed
                var vf = new StringBuilder();
                // Fade-in starts at the first frame of the trimmed output and lasts fadeIn
                // seconds, written with two decimals.
                if (fadeIn > 0)
                {
                    string fadeInDur = fadeIn.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    vf.Append($"fade=t=in:st=0:d={fadeInDur}");
                }
                if (fadeOut > 0)
                {
                    if (vf.Length > 0) vf.Append(',');
                    // The fade-out ends at the selection's end. For a 20 s selection with a 3 s
                    // fade-out, the filter gets st=17.00 and d=3.00. The fades come before setpts
                    // in the chain, so their times are measured on the original selection
                    // timeline.
                    string fadeOutStart = (totalSec - fadeOut).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    string fadeOutDur = fadeOut.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    vf.Append($"fade=t=out:st={fadeOutStart}:d={fadeOutDur}");
                }
                if (speed != 1.0)
                {
                    if (vf.Length > 0) vf.Append(',');
                    string spd = speed.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                    // Dividing timestamps by the factor changes the playback rate: at 2.0,
                    // "setpts=PTS/2.0000" halves every timestamp and the video plays twice as
                    // fast.
                    vf.Append($"setpts=PTS/{spd}");
                }
                // The filter graph is quoted because everything is passed as one custom argument
                // string containing commas.
                if (vf.Length > 0) extraArgs.Append($" -vf \"{vf}\"");

                // Audio filters (skip if no audio)
                if (!noAudio)
                {
                    // The audio filters mirror the video fades with the same start and duration
                    // values, and append the tempo chain so the sound matches the video speed.
                    var af = new StringBuilder();
                    if (fadeIn > 0)
                    {
                        string afInDur = fadeIn.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                        af.Append($"afade=t=in:st=0:d={afInDur}");
                    }
                    if (fadeOut > 0)
                    {
                        if (af.Length > 0) af.Append(',');
                        string afOutStart = (totalSec - fadeOut).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                        string afOutDur = fadeOut.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                        af.Append($"afade=t=out:st={afOutStart}:d={afOutDur}");
                    }
                    if (speed != 1.0)
                    {
                        // BuildAtempoChain returns an empty string only for 1.0, which cannot
                        // reach this branch; the emptiness check still keeps a stray comma out of
                        // the chain.
                        string chain = BuildAtempoChain(speed);
                        if (!string.IsNullOrEmpty(chain))
                        {
                            if (af.Length > 0) af.Append(',');
                            af.Append(chain);
                        }
                    }
                    if (af.Length > 0) extraArgs.Append($" -af \"{af}\"");
                }

                // Same input range as the other paths; all arguments, including codecs and
                // filters, go in as one custom string.
                await FFMpegArguments
                    .FromFileInput(_inputPath, false, o => o.Seek(start).EndSeek(end))
                    .OutputToFile(outPath, overwrite: true, o => o.WithCustomArgument(extraArgs.ToString()))
                    .CancellableThrough(_cts.Token)
                    .ProcessAsynchronously();
            }

            // Success is reported only after the awaited ffmpeg call returns without throwing; the
            // open-output button then points at this file.
            lblStatus.Text = $"{T("done")} → {Path.GetFileName(outPath)}";
            _lastOutputPath = outPath;
            btnOpenOutput.Visibility = Visibility.Visible;
        }
        catch (OperationCanceledException)
        {
            // Reached when the token cancellation surfaces as an OperationCanceledException from
            // the awaited call.
            lblStatus.Text = T("cancelled");
        }
        catch (Exception ex)
        {
            // Any other failure, such as ffmpeg exiting with an error, is reported in the status
            // line with the exception's message.
            lblStatus.Text = $"Error: {ex.Message}";
        }
        finally
        {
            // Runs on every outcome: the token source is disposed and cleared and the convert
            // controls return to their idle state.
            _cts?.Dispose();
            _cts = null;
            _isBusy = false;
            btnConvert.IsEnabled = true;
            btnCancel.Visibility = Visibility.Collapsed;
            pbConvert.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Cancels the token passed to CancellableThrough. It does nothing when no conversion is
    /// running, because _cts is null then.
    /// </summary>
    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        _cts?.Cancel();
    }

    // ── Pick output folder/file ──────────────────────────────────────

    private void BtnPickFolder_Click(object sender, RoutedEventArgs e)
    {
        // The filter and default extension follow the currently selected output format; an unknown
        // tag falls back to mp4.
        string format = (comboFormat.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "mp4";
        string filter = format switch
        {
            "mp4" => "MP4 video|*.mp4",
            "mov" => "MOV video|*.mov",
            "mkv" => "MKV video|*.mkv",
            "avi" => "AVI video|*.avi",
            "webm" => "WebM video|*.webm",
            "gif" => "GIF animation|*.gif",
            _ => "MP4 video|*.mp4",
        };

        // The suggested name is the source's base name, and the starting folder is the chosen
        // output folder, else the source folder, else empty.
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = filter,
            DefaultExt = format,
            FileName = !string.IsNullOrEmpty(_inputPath)
                ? Path.GetFileNameWithoutExtension(_inputPath) : "",
            InitialDirectory = !string.IsNullOrEmpty(_outFolder)
                ? _outFolder
                : !string.IsNullOrEmpty(_inputPath)
                    ? Path.GetDirectoryName(_inputPath)
                    : "",
        };

        if (dlg.ShowDialog() != true) return;
        _customOutputPath = dlg.FileName;
        // The dialog's folder also becomes _outFolder, so after the next LoadFile clears the
        // custom file, output still goes to this folder.
        _outFolder = Path.GetDirectoryName(_customOutputPath)!;
        lblOutFolder.Text = _outFolder;
        btnPickFolder.Content = "📁 " + Path.GetFileName(_customOutputPath);
    }

    // ── Open output folder ────────────────────────────────────────────

    private void BtnOpenOutput_Click(object sender, RoutedEventArgs e)
    {
        // Acts only if the last output still exists. The /select switch opens Explorer with the
        // file highlighted, and quote characters are removed from the path before it is wrapped in
        // quotes.
        if (!string.IsNullOrEmpty(_lastOutputPath) && File.Exists(_lastOutputPath))
        {
            Process.Start("explorer.exe", $"/select,\"{_lastOutputPath.Replace("\"", "")}\"");
        }
    }

    // ── License ────────────────────────────────────────────────────────

    private void BtnBuyPro_Click(object sender, RoutedEventArgs e)
        => OpenUrl("https://videotrimmer.example/#pricing");

    /// <summary>
    /// Opens the license dialog modally with this window's translator, so it shows the current
    /// language. UpdateProUI runs after it closes to reflect any activation.
    /// </summary>
    private void BtnHaveKey_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new LicenseDialog(_licensePath, T, "https://videotrimmer.example/#pricing")
        {
            Owner = this
        };
        dlg.ShowDialog();
        UpdateProUI();
    }

    /// <summary>
    /// Asks for confirmation, then deletes the license file; a failed delete is ignored.
    /// </summary>
    private void BtnManageLicense_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(T("deact_confirm"),
            T("deact_title"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        try { File.Delete(_licensePath); } catch { }
        // Invalidated after the file is gone and before UpdateProUI asks LicenseValidator again.
        LicenseValidator.InvalidateCache();
        UpdateProUI();
    }

    /// <summary>
    /// Switches between the purchase card and the activated card and enables or disables the pro
    /// controls. With fast trim on, the speed, quality and fade controls are disabled because
    /// stream copy cannot apply them, while audio removal stays available.
    /// </summary>
    private void UpdateProUI()
    {
        // Guards against running before the controls exist.
        if (proCard == null) return;

        bool pro = LicenseValidator.IsProUnlocked(_licensePath);
        proCard.Visibility = pro ? Visibility.Collapsed : Visibility.Visible;
        proActiveCard.Visibility = pro ? Visibility.Visible : Visibility.Collapsed;

        bool fast = pro && chkFast.IsChecked == true;
        chkFast.IsEnabled = pro;
        chkNoAudio.IsEnabled = pro;
        comboSpeed.IsEnabled = pro && !fast;
        sliderQuality.IsEnabled = pro && !fast;
        sliderFadeIn.IsEnabled = pro && !fast;
        sliderFadeOut.IsEnabled = pro && !fast;

        // SetResourceReference keeps these colours bound to the resource keys, so they follow a
        // later theme swap without another call.
        tbFadeIn.SetResourceReference(TextBlock.ForegroundProperty, pro ? "ThemeText2" : "ThemeProLock");
        tbFadeOut.SetResourceReference(TextBlock.ForegroundProperty, pro ? "ThemeText2" : "ThemeProLock");
        tbSpeed.SetResourceReference(TextBlock.ForegroundProperty, pro ? "ThemeText2" : "ThemeProLock");
        tbQuality.SetResourceReference(TextBlock.ForegroundProperty, pro ? "ThemeText2" : "ThemeProLock");

        // Labels are re-translated here as well as in ApplyLanguage, so the lock symbol appears or
        // disappears as the license state changes.
        chkFast.Content = ProText("fast_trim", pro);
        chkNoAudio.Content = ProText("no_audio", pro);
        tbFadeIn.Text = ProText("fade_in", pro);
        tbFadeOut.Text = ProText("fade_out", pro);
        tbSpeed.Text = ProText("speed_label", pro);
        tbQuality.Text = ProText("quality_label", pro);
    }

    // ── Language ────────────────────────────────────────────────────────

    private void ApplyLanguage()
    {
        // Re-applies every translated text to the window, rebuilds the folder button caption and
        // the update banner in the new language, then refreshes the language buttons and the pro
        // labels.
        lblVersion.Text = $"v{AppVersion}";
        btnConvert.Content = T("trim");
        btnCancel.Content = T("cancel");
        // The button shows the picked file's name first, else the chosen folder's name, else the
        // translated prompt.
        btnPickFolder.Content = !string.IsNullOrEmpty(_customOutputPath)
            ? "📁 " + Path.GetFileName(_customOutputPath)
            : !string.IsNullOrEmpty(_outFolder)
                ? "📁 " + Path.GetFileName(_outFolder)
                : T("pick_folder");
        btnOpenOutput.Content = T("open_output");
        btnDonate.Content = T("donate");
        tbSubtitle.Text = T("subtitle");
        tbDropText.Text = T("drop_text");
        btnChangeFile.Content = T("change_file");
        btnBrowse.Content = T("browse_file");
        tbStartTime.Text = T("start_time");
        tbEndTime.Text = T("end_time");
        tbDuration.Text = T("duration");
        tbOptions.Text = T("options");
        tbOutFormat.Text = T("out_format");
        tbOutFolderLabel.Text = T("out_folder");
        btnSetStart.Content = T("set_start");
        btnSetEnd.Content = T("set_end");
        btnPreviewSeg.Content = T("preview_seg");
        tbProSection.Text = T("pro_section");
        tbProCardTitle.Text = T("pro_card_title");
        tbProFeat1.Text = T("pro_feat_1");
        tbProFeat2.Text = T("pro_feat_2");
        tbProFeat3.Text = T("pro_feat_3");
        tbProFeat4.Text = T("pro_feat_4");
        tbProFeat5.Text = T("pro_feat_5");
        btnBuyPro.Content = T("buy_pro");
        btnHaveKey.Content = T("have_key");
        tbProActiveTitle.Text = T("pro_active_title");
        tbProActiveSub.Text = T("pro_active_sub");
        btnManageLicense.Content = T("manage_lic");
        // Text containing a path separator is treated as a real folder path and kept; anything
        // else is taken as the same-as-source placeholder and re-translated.
        if (!lblOutFolder.Text.Contains('\\') && !lblOutFolder.Text.Contains('/'))
            lblOutFolder.Text = T("same_src");
        // The banner text is rebuilt only if a newer version was already found.
        if (_updateVersion != null)
        {
            lblBannerMsg.Text = string.Format(T("update_msg"), _updateVersion);
            lblBannerDownload.Text = T("update_download");
        }
        UpdateLangButtons();
        UpdateProUI();
    }

    private void UpdateLangButtons()
    {
        // Skipped until the buttons exist, because ApplyTheme can call this during construction.
        if (btnLangSK == null) return;
        var active = new SolidColorBrush(Color.FromRgb(220, 38, 38));
        var white = Brushes.White;
        var trans = Brushes.Transparent;
        // Read from the merged theme dictionary, so ApplyTheme calls this again after every theme
        // swap.
        var subtitleColor = (Brush)Application.Current.Resources["ThemeSubtitle"];
        var btnBorder = new SolidColorBrush(Color.FromArgb(80, 252, 165, 165));
        var btnBorderThick = new Thickness(1);

        foreach (var (btn, code) in new[] {
            (btnLangSK, "sk"),
            (btnLangEN, "en"),
            (btnLangCZ, "cz"),
            (btnLangDE, "de")
        })
        {
            // Exactly one button, the one whose code equals _lang, gets the filled red style; the
            // rest get a transparent fill with a faint border.
            bool isActive = code == _lang;
            btn.Background = isActive ? active : trans;
            btn.Foreground = isActive ? white : subtitleColor;
            btn.BorderBrush = isActive ? active : btnBorder;
            btn.BorderThickness = btnBorderThick;
        }
    }

    /// <summary>
    /// The choice is saved before the texts are refreshed, so it is kept for the next start even if
    /// refreshing fails.
    /// </summary>
    private void SetLang(string lang)
    {
        _lang = lang;
        SaveLanguage();
        ApplyLanguage();
    }

    private void BtnLang_Click(object sender, RoutedEventArgs e)
    {
        // The language code comes from the clicked button's Tag; a button without a string Tag is
        // ignored.
        if (sender is Button btn && btn.Tag is string code)
            SetLang(code);
    }

    private void BtnDonate_Click(object sender, RoutedEventArgs e)
        => OpenUrl("https://ko-fi.com/exampleuser");

    private void LblEvneviaLink_Click(object sender, MouseButtonEventArgs e)
        => OpenUrl("https://maker.example");

    private void BannerDownload_Click(object sender, MouseButtonEventArgs e)
        => OpenUrl("https://videotrimmer.example");

    /// <summary>
    /// UseShellExecute hands the URL to the shell, which opens it in the default browser.
    /// </summary>
    private static void OpenUrl(string url)
        => Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });

    /// <summary>
    /// A valid code in the saved file wins. Otherwise the UI culture's two-letter code decides: de,
    /// cs and en map to de, cz and en, and anything else, such as French, gives sk. Read errors
    /// fall through to the culture check.
    /// </summary>
    private string LoadLanguage()
    {
        try
        {
            if (File.Exists(LangPath))
            {
                var l = File.ReadAllText(LangPath).Trim();
                if (Array.IndexOf(LangCodes, l) >= 0)
                    return l;
            }
        }
        catch { }
        var system = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
        return system switch { "de" => "de", "cs" => "cz", "en" => "en", _ => "sk" };
    }

    /// <summary>
    /// Creates the application-data folder if needed and writes only the language code; write
    /// failures are ignored.
    /// </summary>
    private void SaveLanguage()
    {
        try
        {
            Directory.CreateDirectory(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataDir));
            File.WriteAllText(LangPath, _lang, Encoding.UTF8);
        }
        catch { }
    }

    // ── Theme ──────────────────────────────────────────────────────────

    private void BtnTheme_Click(object sender, RoutedEventArgs e)
    {
        // Flips the theme, applies it immediately and saves it for the next start.
        _isDark = !_isDark;
        ApplyTheme();
        SaveSettings();
    }

    /// <summary>
    /// Loads Themes/DarkTheme.xaml or Themes/LightTheme.xaml and makes it the application's only
    /// merged dictionary, replacing every dictionary merged before.
    /// </summary>
    private void ApplyTheme()
    {
        var dict = new ResourceDictionary
        {
            Source = new Uri("Themes/" + (_isDark ? "Dark" : "Light") + "Theme.xaml", UriKind.Relative)
        };
        Application.Current.Resources.MergedDictionaries.Clear();
        Application.Current.Resources.MergedDictionaries.Add(dict);

        // The theme button's content is taken from the new dictionary's ThemeIcon resource.
        if (btnTheme != null)
            btnTheme.Content = Application.Current.Resources["ThemeIcon"];

        if (btnLangSK != null)
            UpdateLangButtons();
    }

    // ── Settings persistence ─────────────────────────────────────────

    private string SettingsPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        AppDataDir, "settings.dat");

    /// <summary>
    /// Reads key=value lines, splitting at the first '=' only. Just the "dark" key is understood,
    /// lines without '=' are skipped, and a missing or unreadable file leaves the light theme.
    /// </summary>
    private void LoadSettings()
    {
        try
        {
            if (!File.Exists(SettingsPath)) return;
            foreach (var line in File.ReadAllLines(SettingsPath))
            {
                var parts = line.Split('=', 2);
                if (parts.Length < 2) continue;
                switch (parts[0])
                {
                    case "dark": _isDark = parts[1] == "1"; break;
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Rewrites the whole file with the single dark setting; any failure is ignored.
    /// </summary>
    private void SaveSettings()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllLines(SettingsPath, new[]
            {
                $"dark={(_isDark ? "1" : "0")}"
            });
        }
        catch { }
    }

    // ── Auto-update check ──────────────────────────────────────────────

    private async Task CheckForUpdateAsync()
    {
        // Reads the first "version" string from the response with a regular expression rather than
        // a JSON parser. Version.TryParse compares numerically, so "1.10.0" counts as newer than
        // "1.2.8". Network or parse errors end the check without a message.
        try
        {
            var json = await _http.GetStringAsync("https://videotrimmer.example/version.json");
            var m = System.Text.RegularExpressions.Regex.Match(json, @"""version""\s*:\s*""([^""]+)""");
            if (!m.Success) return;
            var latest = m.Groups[1].Value.Trim();
            if (Version.TryParse(latest, out var newVer) && Version.TryParse(AppVersion, out var curVer)
                && newVer > curVer)
            {
                // Dispatcher.Invoke runs the banner update on the UI thread, whichever thread the
                // continuation resumed on.
                Dispatcher.Invoke(() => ShowUpdateBanner(latest));
            }
        }
        catch { }
    }

    private void ShowUpdateBanner(string version)
    {
        // Prevents the banner from being set up twice; closing it through HideUpdateBanner resets
        // the flag.
        if (_bannerShown) return;
        _updateVersion = version;
        lblBannerMsg.Text = string.Format(T("update_msg"), version);
        lblBannerDownload.Text = T("update_download");
        bannerPanel.Visibility = Visibility.Visible;
        _bannerShown = true;
    }

    private void HideUpdateBanner()
    {
        bannerPanel.Visibility = Visibility.Collapsed;
        _bannerShown = false;
    }

    private void BtnBannerClose_Click(object sender, RoutedEventArgs e)
    {
        HideUpdateBanner();
    }

    // ── Window closing ─────────────────────────────────────────────────

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // Cancels a running conversion, stops both timers and closes the media before the window
        // goes away.
        _cts?.Cancel();
        _previewTimer.Stop();
        _posTimer.Stop();
        mediaPlayer.Stop();
        mediaPlayer.Close();
    }

    // ── Helpers ────────────────────────────────────────────────────────

    private static string FormatDuration(TimeSpan ts)
        => ts.TotalHours >= 1 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"m\:ss");

    /// <summary>
    /// Uses binary units with one decimal for GB and MB and none for KB: 1,572,864 bytes shows as
    /// "1.5 MB", 2048 as "2 KB" and 500 as "500 B".
    /// </summary>
    private static string FormatSize(long bytes) =>
        bytes >= 1024 * 1024 * 1024 ? $"{bytes / (1024.0 * 1024 * 1024):F1} GB" :
        bytes >= 1024 * 1024 ? $"{bytes / (1024.0 * 1024):F1} MB" :
        bytes >= 1024 ? $"{bytes / 1024.0:F0} KB" : $"{bytes} B";
}
