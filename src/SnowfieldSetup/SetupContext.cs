/*
 * Enums for the setup UI's text language and its install stage, each member numbered explicitly.
 */
namespace SnowfieldSetup;

/// <summary>界面文案语言。</summary>
internal enum UiLanguage
{
    ZhCn = 0,
    ZhTw = 1,
    En = 2
}

/// <summary>当前安装流程阶段。</summary>
internal enum InstallPhase
{
    Preparing = 0,
    Extracting = 1,
    Shortcuts = 2
}
