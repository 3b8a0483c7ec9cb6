/*
 * Holds the installer's interface text in Simplified Chinese, Traditional Chinese and English, and
 * picks which set to use. Each language is one fixed instance of the record, built once and
 * shared. Detect reads the current UI culture and maps it to a language. For turns that language
 * into its string set. Callers read fields by name, and fill the three prompt templates with the
 * installed version as {0} and the incoming version as {1}.
 */
using System.Globalization;

namespace SnowfieldSetup;

/// <summary>
/// The parameters are positional and all are strings, so each table below must pass its values in
/// exactly this order. A swapped pair still compiles and just shows the wrong text in that slot.
/// </summary>
internal sealed record UiStrings(
    string WindowTitle,
    string HeaderTitle,
    string HeaderSubtitle,
    string LanguageLabel,
    string Simplified,
    string Traditional,
    string English,
    string InstallLocation,
    string InstallLocationHint,
    string Browse,
    string VersionLabel,
    string InstallerVersionLabel,
    string InstalledVersionLabel,
    string NewVersionLabel,
    string NotInstalled,
    string UnknownVersion,
    string UpdateTitle,
    string DowngradeTitle,
    string OverwriteTitle,
    string UpdatePrompt,
    string DowngradePrompt,
    string OverwritePrompt,
    string UpdateAction,
    string DowngradeAction,
    string OverwriteAction,
    string CancelAction,
    string InstallButton,
    string Installing,
    string InstallingDetail,
    string LaunchAfterInstall,
    string DesktopShortcut,
    string StartMenuShortcut,
    string FinishButton,
    string LaunchButton,
    string CloseButton,
    string RetryButton,
    string StatusPreparing,
    string StatusExtracting,
    string StatusShortcuts,
    string StatusDone,
    string StatusFailed,
    string PayloadMissing,
    string RunningClosed,
    string PerUserNote,
    string ShortcutWarning,
    string OpenFolder)
{
    /// <summary>
    /// The Simplified, Traditional and English entries are the same native names in all three
    /// tables, so the language picker always shows each option in its own script. StatusFailed ends
    /// in a colon here and in a trailing space in English, ready for appended error text.
    /// </summary>
    private static readonly UiStrings ZhCn = new(
        "Snowfield 安装程序",
        "安装 Snowfield",
        "为 Windows 安装 Snowfield 桌面客户端。",
        "语言",
        "简体中文",
        "繁體中文",
        "English",
        "安装位置",
        "默认安装到当前用户目录，不需要管理员权限。",
        "浏览…",
        "版本",
        "安装器版本",
        "已安装版本",
        "新版本",
        "未安装",
        "未知版本",
        "发现更新",
        "版本降级",
        "覆盖安装",
        "已安装版本 {0}，本次安装 {1}。是否更新？",
        "已安装版本 {0}，本次安装 {1}。这是降级操作，可能导致数据或兼容性问题。是否继续？",
        "已安装版本 {0}，本次安装 {1}。版本相同，是否覆盖安装？",
        "更新",
        "仍要降级",
        "覆盖安装",
        "取消",
        "安装",
        "正在安装…",
        "正在释放客户端文件…",
        "安装完成后启动 Snowfield",
        "创建桌面快捷方式",
        "添加到开始菜单",
        "完成",
        "启动 Snowfield",
        "关闭",
        "重试",
        "准备安装…",
        "正在释放客户端文件…",
        "正在创建快捷方式…",
        "安装完成。",
        "安装失败：",
        "安装包缺少客户端文件，请重新下载安装程序。",
        "已关闭正在运行的 Snowfield。",
        "安装到当前用户目录，不会修改系统目录。",
        "安装完成，但创建快捷方式失败。可手动运行安装目录中的 snowfield.exe。",
        "打开安装目录");

    /// <summary>
    /// Follows the parameter order of ZhCn line for line. Only the wording differs, with
    /// Traditional script and terms such as 捷徑 for shortcut. The language-name entries stay
    /// unchanged.
    /// </summary>
    private static readonly UiStrings ZhTw = new(
        "Snowfield 安裝程式",
        "安裝 Snowfield",
        "為 Windows 安裝 Snowfield 桌面用戶端。",
        "語言",
        "简体中文",
        "繁體中文",
        "English",
        "安裝位置",
        "預設安裝到目前使用者目錄，不需要系統管理員權限。",
        "瀏覽…",
        "版本",
        "安裝器版本",
        "已安裝版本",
        "新版本",
        "未安裝",
        "未知版本",
        "發現更新",
        "版本降級",
        "覆寫安裝",
        "已安裝版本 {0}，本次安裝 {1}。是否更新？",
        "已安裝版本 {0}，本次安裝 {1}。這是降級操作，可能導致資料或相容性問題。是否繼續？",
        "已安裝版本 {0}，本次安裝 {1}。版本相同，是否覆寫安裝？",
        "更新",
        "仍要降級",
        "覆寫安裝",
        "取消",
        "安裝",
        "正在安裝…",
        "正在解壓縮用戶端檔案…",
        "安裝完成後啟動 Snowfield",
        "建立桌面捷徑",
        "加入開始功能表",
        "完成",
        "啟動 Snowfield",
        "關閉",
        "重試",
        "準備安裝…",
        "正在解壓縮用戶端檔案…",
        "正在建立捷徑…",
        "安裝完成。",
        "安裝失敗：",
        "安裝包缺少用戶端檔案，請重新下載安裝程式。",
        "已關閉正在執行的 Snowfield。",
        "安裝到目前使用者目錄，不會修改系統目錄。",
        "安裝完成，但建立捷徑失敗。可手動執行安裝目錄中的 snowfield.exe。",
        "開啟安裝目錄");

    /// <summary>
    /// The fallback table: For returns it for any value other than the two Chinese ones.
    /// </summary>
    private static readonly UiStrings En = new(
        "Snowfield Setup",
        "Install Snowfield",
        "Install the Snowfield desktop client for Windows.",
        "Language",
        "简体中文",
        "繁體中文",
        "English",
        "Install location",
        "Installs into your user profile; administrator rights are not required.",
        "Browse…",
        "Version",
        "Installer version",
        "Installed version",
        "New version",
        "Not installed",
        "Unknown version",
        "Update available",
        "Downgrade",
        "Overwrite installation",
        "Installed {0}, installing {1}. Update?",
        "Installed {0}, installing {1}. This is a downgrade and may cause data or compatibility issues. Continue?",
        "Installed {0}, installing {1}. Same version. Overwrite?",
        "Update",
        "Downgrade anyway",
        "Overwrite",
        "Cancel",
        "Install",
        "Installing…",
        "Extracting client files…",
        "Launch Snowfield after installation",
        "Create a desktop shortcut",
        "Add to Start menu",
        "Finish",
        "Launch Snowfield",
        "Close",
        "Retry",
        "Preparing installation…",
        "Extracting client files…",
        "Creating shortcuts…",
        "Installation complete.",
        "Installation failed: ",
        "The installer is missing the client payload. Download the installer again.",
        "Snowfield was running and has been closed.",
        "Installs into your user profile and does not modify system folders.",
        "Installation completed, but shortcut creation failed. Run snowfield.exe from the install folder.",
        "Open install folder");

    /// <summary>
    /// Returns one of the three shared instances rather than a new object. The discard arm covers
    /// UiLanguage.En and any other or undefined enum value, so the result is never null.
    /// </summary>
    public static UiStrings For(UiLanguage language) =>
        language switch
        {
            UiLanguage.ZhCn => ZhCn,
            UiLanguage.ZhTw => ZhTw,
            _ => En,
        };

    /// <summary>
    /// Selects the interface language from the current thread's UI culture. The user can still
    /// change it later through the language picker.
    /// </summary>
    public static UiLanguage Detect()
    {
        // Turns underscores into hyphens so names written as zh_TW are tested the same way as
        // zh-TW.
        var culture = CultureInfo.CurrentUICulture.Name.Replace('_', '-');
        // Any culture whose name starts with "zh", in any case, counts as Chinese. This includes
        // the bare "zh", which ends up as Simplified. The invariant culture has an empty name and
        // falls through to English.
        if (culture.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
        {
            // Each marker is searched anywhere in the name, ignoring case. For example,
            // "zh-Hant-TW" and "zh-HK" both match, while "zh-CN" and "zh-Hans-SG" match none.
            if (culture.Contains("TW", StringComparison.OrdinalIgnoreCase) ||
                culture.Contains("HK", StringComparison.OrdinalIgnoreCase) ||
                culture.Contains("MO", StringComparison.OrdinalIgnoreCase) ||
                culture.Contains("Hant", StringComparison.OrdinalIgnoreCase))
            {
                return UiLanguage.ZhTw;
            }

            // Any Chinese culture without one of the Traditional markers gets Simplified.
            return UiLanguage.ZhCn;
        }

        // Non-Chinese cultures, such as "fr-FR" or "ja-JP", get English.
        return UiLanguage.En;
    }
}
