/*
 * Runs a setup wizard in a WinUI window whose controls are all built in code. At start it reads
 * the release bundled with the setup and any release already in the target folder. Clicking
 * install runs the installer on a background task and reports progress back to the UI thread. The
 * UI language follows the system through a two-second poll until the user picks one, which pins
 * it, and colours are derived from the live system theme and reapplied when it changes. The
 * `_installing` and `_done` flags decide what the toggles, browse button and install button do:
 * Install, then Finish (which closes the window), or Retry after a failure.
 */
namespace SnowfieldSetup;

using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI.ViewManagement;
using WinRT.Interop;

public sealed class MainWindow : Window
{
    private readonly ComboBox _languageBox = new();
    private readonly TextBlock _pathText = new();
    private readonly Button _installButton = new();
    private readonly Button _browseButton = new();
    private readonly Border _pathShell = new();
    private readonly Border _progressTrack = new();
    private readonly Border _progressFill = new();
    /// <summary>
    /// Each option toggle is a Border with a PointerPressed handler rather than a CheckBox;
    /// UpdateToggles redraws its check glyph from the matching bool.
    /// </summary>
    private readonly Border _launchToggle = new();
    private readonly TextBlock _launchCheck = new();
    private readonly TextBlock _launchLabel = new();
    private readonly Border _desktopToggle = new();
    private readonly TextBlock _desktopCheck = new();
    private readonly TextBlock _desktopLabel = new();
    private readonly Border _startMenuToggle = new();
    private readonly TextBlock _startMenuCheck = new();
    private readonly TextBlock _startMenuLabel = new();
    private readonly TextBlock _headerTitle = new();
    private readonly TextBlock _titleBarText = new();
    private readonly TextBlock _languageLabel = new();
    private readonly TextBlock _pathLabel = new();
    private readonly TextBlock _installerVersionText = new();
    private readonly TextBlock _versionText = new();
    private readonly TextBlock _status = new();
    private readonly Grid _root = new();
    private readonly Grid _titleBar = new();
    /// <summary>
    /// The source of the live system colours read by ApplyTheme and SetStatus; its
    /// ColorValuesChanged event drives theme refresh.
    /// </summary>
    private readonly UISettings _uiSettings = new();
    private readonly DispatcherTimer _languageTimer = new();

    /// <summary>
    /// `_language` is what is shown, `_systemLanguage` is the last language the poll saw, and
    /// `_text` is the string table for `_language`; all three start from the same detection.
    /// </summary>
    private UiLanguage _language = UiStrings.Detect();
    private UiLanguage _systemLanguage = UiStrings.Detect();
    private UiStrings _text = UiStrings.For(UiStrings.Detect());
    /// <summary>
    /// `_bundled` stays null if the bundled version cannot be read, and ConfirmVersionChangeAsync
    /// then treats the versions as equal. `_installed` is null when the folder has no readable
    /// version.
    /// </summary>
    private Installer.ReleaseInfo? _bundled;
    private Installer.ReleaseInfo? _installed;
    /// <summary>
    /// True when the folder already holds installed files, even if no version could be read from
    /// them; it drives the confirm dialog and the "unknown version" text.
    /// </summary>
    private bool _installedFiles;
    /// <summary>
    /// Shown as-is if reading the bundled version fails with anything other than
    /// PayloadMissingException.
    /// </summary>
    private string _version = "1.0.0";
    private string _installerVersion = "1.0.0";
    private string _installDir = Installer.DefaultInstallDir();

    /// <summary>
    /// `_installing` is true only while Installer.Run is in flight. `_done` is set after a
    /// successful install and is never cleared, which turns the install button into Finish.
    /// </summary>
    private bool _installing;
    private bool _done;
    private bool _payloadOk;
    /// <summary>
    /// Set by a user choice in the language box; while set, system language changes are recorded
    /// but not applied.
    /// </summary>
    private bool _languagePinned;
    private bool _launchAfter = true;
    private bool _desktopShortcut = true;
    private bool _startMenuShortcut = true;
    /// <summary>
    /// Kept so ApplyTheme can recolour the status text for the current kind after a theme switch.
    /// </summary>
    private StatusKind _statusKind;

    private enum StatusKind { Normal, Error, Success }

    public MainWindow()
    {
        Title = "Snowfield Setup";
        AppWindow.Resize(new Windows.Graphics.SizeInt32(780, 600));
        ExtendsContentIntoTitleBar = true;

        // A missing payload leaves `_payloadOk` false. Any other exception is only logged and the
        // window still opens; `_payloadOk` then keeps whatever value it had reached when the
        // failure happened.
        try
        {
            _bundled = Installer.ReadBundledVersion();
            _version = _bundled.Name;
            _installerVersion = Installer.InstallerVersion;
            _payloadOk = true;
            RefreshInstalledVersion();
        }
        catch (PayloadMissingException)
        {
            _payloadOk = false;
        }
        catch (Exception ex)
        {
            Program.Log("version read failed: " + ex);
        }

        // The controls must exist before SetTitleBar, ApplyTheme and ApplyStrings can use them,
        // and `_text` must be filled before the payload status below is set.
        Content = BuildUi();
        SetTitleBar(_titleBar);
        ApplyTheme();
        ApplyStrings();

        // Disables install up front; InstallAsync repeats the payload check in case the button is
        // reached anyway.
        if (!_payloadOk)
        {
            SetStatus(_text.PayloadMissing, StatusKind.Error);
            _installButton.IsEnabled = false;
        }

        try
        {
            // ColorValuesChanged can be raised off the UI thread, so ApplyTheme is queued onto
            // this window's dispatcher instead of being called directly.
            _uiSettings.ColorValuesChanged += (_, _) =>
                DispatcherQueue.TryEnqueue(ApplyTheme);
        }
        catch (Exception ex)
        {
            Program.Log("theme listener failed: " + ex);
        }

        // Only a change from the previously detected language does anything. While pinned, the new
        // system language is still stored, so the same value is not treated as a change again on
        // the next tick.
        _languageTimer.Interval = TimeSpan.FromSeconds(2);
        _languageTimer.Tick += (_, _) =>
        {
            var next = UiStrings.Detect();
            if (next == _systemLanguage)
            {
                return;
            }

            _systemLanguage = next;
            if (_languagePinned)
            {
                return;
            }

            _language = next;
            _text = UiStrings.For(_language);
            ApplyStrings();
            // The box shows the followed language too. Setting its index raises SelectionChanged,
            // which pins the language, so the pin is lifted again: this change came from the system.
            _languageBox.SelectedIndex = next switch
            {
                UiLanguage.ZhCn => 0,
                UiLanguage.ZhTw => 1,
                _ => 2,
            };
            _languagePinned = false;
        };
        _languageTimer.Start();
    }

    /// <summary>
    /// The root has a 44-pixel title-bar row above a star row for content. The content grid holds
    /// header, path, versions, actions and status in auto rows 0 to 4, and a star row 5 takes the
    /// remaining height.
    /// </summary>
    private UIElement BuildUi()
    {
        _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
        _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // The wide right padding keeps the title text away from the right end of the extended
        // title bar, where the caption buttons sit.
        _titleBar.Padding = new Thickness(16, 0, 140, 0);
        _titleBarText.VerticalAlignment = VerticalAlignment.Center;
        _titleBarText.FontSize = 13;
        _titleBarText.Opacity = 0.9;
        _titleBar.Children.Add(_titleBarText);
        Grid.SetRow(_titleBar, 0);
        _root.Children.Add(_titleBar);

        var content = new Grid
        {
            Padding = new Thickness(36, 20, 36, 26),
            RowSpacing = 14,
        };
        for (var i = 0; i < 5; i++)
        {
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var header = new Grid { ColumnSpacing = 12 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var titles = new StackPanel { Spacing = 2 };
        _headerTitle.FontSize = 28;
        _headerTitle.FontWeight = FontWeights.SemiBold;
        titles.Children.Add(_headerTitle);
        header.Children.Add(titles);

        var languageStack = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Top };
        _languageLabel.FontSize = 12;
        _languageLabel.Opacity = 0.65;
        _languageBox.MinWidth = 150;
        // Each item's Tag carries its UiLanguage, which the selection handler reads. The item
        // order must match the index mapping used here and in the language timer.
        _languageBox.Items.Add(new ComboBoxItem { Content = "简体中文", Tag = UiLanguage.ZhCn });
        _languageBox.Items.Add(new ComboBoxItem { Content = "繁體中文", Tag = UiLanguage.ZhTw });
        _languageBox.Items.Add(new ComboBoxItem { Content = "English", Tag = UiLanguage.En });
        // The index is set before the SelectionChanged handler is attached, so the initial
        // selection does not pin the language.
        _languageBox.SelectedIndex = _language switch
        {
            UiLanguage.ZhCn => 0,
            UiLanguage.ZhTw => 1,
            _ => 2,
        };
        _languageBox.SelectionChanged += (_, _) =>
        {
            // Ignores a selection with no tagged item, for example when SelectedItem is null.
            if (_languageBox.SelectedItem is not ComboBoxItem { Tag: UiLanguage selected })
            {
                return;
            }

            _languagePinned = true;
            _language = selected;
            _text = UiStrings.For(selected);
            ApplyStrings();
        };
        languageStack.Children.Add(_languageLabel);
        languageStack.Children.Add(_languageBox);
        Grid.SetColumn(languageStack, 1);
        header.Children.Add(languageStack);
        content.Children.Add(header);

        var pathPanel = new StackPanel { Spacing = 6 };
        _pathLabel.FontWeight = FontWeights.SemiBold;
        pathPanel.Children.Add(_pathLabel);

        var pathLine = new Grid { ColumnSpacing = 8 };
        pathLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        pathLine.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        _pathShell.BorderThickness = new Thickness(1);
        _pathShell.CornerRadius = new CornerRadius(6);
        _pathShell.Padding = new Thickness(10, 8, 10, 8);
        _pathShell.Child = _pathText;
        _pathText.TextTrimming = TextTrimming.CharacterEllipsis;
        // Later changed only by BrowseAsync, which also rereads the installed version for the new
        // folder.
        _pathText.Text = _installDir;
        pathLine.Children.Add(_pathShell);

        _browseButton.Click += async (_, _) => await BrowseAsync();
        Grid.SetColumn(_browseButton, 1);
        pathLine.Children.Add(_browseButton);
        pathPanel.Children.Add(pathLine);

        Grid.SetRow(pathPanel, 1);
        content.Children.Add(pathPanel);

        var versionPanel = new StackPanel { Spacing = 2 };
        _installerVersionText.Opacity = 0.65;
        _versionText.Opacity = 0.8;
        versionPanel.Children.Add(_installerVersionText);
        versionPanel.Children.Add(_versionText);
        Grid.SetRow(versionPanel, 2);
        content.Children.Add(versionPanel);

        var actionPanel = new StackPanel { Spacing = 10 };
        // The track has a fixed width of 360 and the fill overlays it in the same grid cell, both
        // left-aligned. The fill's width is set by the install progress callback, and both stay
        // collapsed until SetBusy(true).
        _progressTrack.Height = 4;
        _progressTrack.Width = 360;
        _progressTrack.HorizontalAlignment = HorizontalAlignment.Left;
        _progressTrack.CornerRadius = new CornerRadius(2);
        _progressTrack.Visibility = Visibility.Collapsed;
        _progressFill.Height = 4;
        _progressFill.Width = 0;
        _progressFill.HorizontalAlignment = HorizontalAlignment.Left;
        _progressFill.CornerRadius = new CornerRadius(2);
        _progressFill.Visibility = Visibility.Collapsed;

        var progress = new Grid();
        progress.Children.Add(_progressTrack);
        progress.Children.Add(_progressFill);
        actionPanel.Children.Add(progress);

        _installButton.MinWidth = 150;
        _installButton.HorizontalAlignment = HorizontalAlignment.Left;
        _installButton.Click += async (_, _) => await InstallAsync();
        actionPanel.Children.Add(_installButton);

        // The glyphs come from a symbol font, and the fixed width of 16 lets the checked and
        // unchecked glyphs take the same space so the label does not move.
        _launchCheck.Width = 16;
        _launchCheck.FontFamily = new FontFamily("Segoe UI Symbol");
        _launchLabel.FontSize = 13;
        var launchRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        launchRow.Children.Add(_launchCheck);
        launchRow.Children.Add(_launchLabel);
        _launchToggle.Padding = new Thickness(8, 6, 10, 6);
        _launchToggle.CornerRadius = new CornerRadius(6);
        _launchToggle.HorizontalAlignment = HorizontalAlignment.Left;
        _launchToggle.Child = launchRow;
        // Clicks are ignored during and after installing; SetBusy also turns off hit testing then.
        // The launch choice is read after the install finishes, while the shortcut choices are
        // captured when it starts.
        _launchToggle.PointerPressed += (_, _) =>
        {
            if (_installing || _done)
            {
                return;
            }

            _launchAfter = !_launchAfter;
            UpdateToggles();
        };
        actionPanel.Children.Add(_launchToggle);

        _desktopToggle.Padding = new Thickness(8, 6, 10, 6);
        _desktopToggle.CornerRadius = new CornerRadius(6);
        _desktopToggle.HorizontalAlignment = HorizontalAlignment.Left;
        _desktopCheck.Width = 16;
        _desktopCheck.FontFamily = new FontFamily("Segoe UI Symbol");
        _desktopLabel.FontSize = 13;
        var desktopRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        desktopRow.Children.Add(_desktopCheck);
        desktopRow.Children.Add(_desktopLabel);
        _desktopToggle.Child = desktopRow;
        _desktopToggle.PointerPressed += (_, _) =>
        {
            if (_installing || _done)
            {
                return;
            }

            _desktopShortcut = !_desktopShortcut;
            UpdateToggles();
        };
        actionPanel.Children.Add(_desktopToggle);

        _startMenuToggle.Padding = new Thickness(8, 6, 10, 6);
        _startMenuToggle.CornerRadius = new CornerRadius(6);
        _startMenuToggle.HorizontalAlignment = HorizontalAlignment.Left;
        _startMenuCheck.Width = 16;
        _startMenuCheck.FontFamily = new FontFamily("Segoe UI Symbol");
        _startMenuLabel.FontSize = 13;
        var startMenuRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        startMenuRow.Children.Add(_startMenuCheck);
        startMenuRow.Children.Add(_startMenuLabel);
        _startMenuToggle.Child = startMenuRow;
        _startMenuToggle.PointerPressed += (_, _) =>
        {
            if (_installing || _done)
            {
                return;
            }

            _startMenuShortcut = !_startMenuShortcut;
            UpdateToggles();
        };
        actionPanel.Children.Add(_startMenuToggle);

        // Draws the initial glyphs. The labels are empty here until ApplyStrings fills `_text`
        // into them.
        UpdateToggles();
        Grid.SetRow(actionPanel, 3);
        content.Children.Add(actionPanel);

        _status.TextWrapping = TextWrapping.Wrap;
        _status.Opacity = 0.85;
        Grid.SetRow(_status, 4);
        content.Children.Add(_status);

        Grid.SetRow(content, 1);
        _root.Children.Add(content);

        return _root;
    }

    /// <summary>
    /// The labels are rewritten along with the glyphs because a language change calls this too.
    /// </summary>
    private void UpdateToggles()
    {
        _launchCheck.Text = _launchAfter ? "☑" : "☐";
        _launchLabel.Text = _text.LaunchAfterInstall;
        _desktopCheck.Text = _desktopShortcut ? "☑" : "☐";
        _desktopLabel.Text = _text.DesktopShortcut;
        _startMenuCheck.Text = _startMenuShortcut ? "☑" : "☐";
        _startMenuLabel.Text = _text.StartMenuShortcut;
    }

    /// <summary>
    /// Every visible string is refreshed from `_text`. The install button text is picked from
    /// state, with installing taking priority over done.
    /// </summary>
    private void ApplyStrings()
    {
        Title = _text.WindowTitle;
        _titleBarText.Text = _text.WindowTitle;
        _headerTitle.Text = _text.HeaderTitle;
        _languageLabel.Text = _text.LanguageLabel;
        _pathLabel.Text = _text.InstallLocation;
        _browseButton.Content = _text.Browse;
        _installerVersionText.Text = _text.InstallerVersionLabel + " " + _installerVersion;
        UpdateVersionText();
        UpdateToggles();

        if (_installing)
        {
            _installButton.Content = _text.Installing;
        }
        else if (_done)
        {
            _installButton.Content = _text.FinishButton;
        }
        else
        {
            _installButton.Content = _text.InstallButton;
        }
    }

    /// <summary>
    /// All colours derive from the system background, foreground and accent. Tints are the
    /// foreground at reduced alpha: muted text uses 190 of 255, and panels use 28 in dark theme or
    /// 16 in light. For example, a white foreground at alpha 28 gives roughly an 11% white wash
    /// over the background. Any failure is logged and leaves the previous colours in place.
    /// </summary>
    private void ApplyTheme()
    {
        try
        {
            var background = _uiSettings.GetColorValue(UIColorType.Background);
            var foreground = _uiSettings.GetColorValue(UIColorType.Foreground);
            // Read from the live system colours, so the flag follows a theme switch as well.
            var dark = IsDark(foreground);
            var accent = _uiSettings.GetColorValue(UIColorType.Accent);
            var muted = Windows.UI.Color.FromArgb(190, foreground.R, foreground.G, foreground.B);
            var shell = Windows.UI.Color.FromArgb(dark ? (byte)28 : (byte)16, foreground.R, foreground.G, foreground.B);
            var shellBorder = Windows.UI.Color.FromArgb(dark ? (byte)48 : (byte)34, foreground.R, foreground.G, foreground.B);

            _root.Background = new SolidColorBrush(background);
            _titleBar.Background = new SolidColorBrush(background);
            _titleBarText.Foreground = new SolidColorBrush(muted);
            _languageLabel.Foreground = new SolidColorBrush(muted);
            _installerVersionText.Foreground = new SolidColorBrush(muted);
            _versionText.Foreground = new SolidColorBrush(muted);
            _pathShell.Background = new SolidColorBrush(shell);
            _pathShell.BorderBrush = new SolidColorBrush(shellBorder);
            _progressTrack.Background = new SolidColorBrush(shell);
            _progressFill.Background = new SolidColorBrush(accent);
            _launchToggle.Background = new SolidColorBrush(shell);
            _desktopToggle.Background = new SolidColorBrush(shell);
            _startMenuToggle.Background = new SolidColorBrush(shell);
            // Recoloured from the stored `_statusKind`, so an error stays red-toned after a theme
            // switch.
            _status.Foreground = new SolidColorBrush(StatusColor(foreground, dark));

            var titleBar = AppWindow.TitleBar;
            // Transparent caption button backgrounds let the root background show through. Hover
            // and pressed tints are faint layers of the foreground colour.
            titleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
            titleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
            titleBar.ButtonForegroundColor = foreground;
            titleBar.ButtonInactiveForegroundColor = Windows.UI.Color.FromArgb(120, foreground.R, foreground.G, foreground.B);
            titleBar.ButtonHoverBackgroundColor = Windows.UI.Color.FromArgb(24, foreground.R, foreground.G, foreground.B);
            titleBar.ButtonPressedBackgroundColor = Windows.UI.Color.FromArgb(40, foreground.R, foreground.G, foreground.B);
        }
        catch (Exception ex)
        {
            Program.Log("theme apply failed: " + ex);
        }
    }

    /// <summary>
    /// Normal status uses the plain foreground; errors and successes use a fixed colour pair chosen
    /// by theme.
    /// </summary>
    private Windows.UI.Color StatusColor(Windows.UI.Color foreground, bool dark)
    {
        return _statusKind switch
        {
            StatusKind.Error => dark
                ? Windows.UI.Color.FromArgb(255, 255, 153, 164)
                : Windows.UI.Color.FromArgb(255, 196, 43, 28),
            StatusKind.Success => dark
                ? Windows.UI.Color.FromArgb(255, 108, 203, 143)
                : Windows.UI.Color.FromArgb(255, 15, 123, 63),
            _ => foreground,
        };
    }

    /// <summary>
    /// Reads the foreground itself rather than relying on ApplyTheme, so the colour matches the
    /// current theme whenever a status is set.
    /// </summary>
    private void SetStatus(string text, StatusKind kind)
    {
        _statusKind = kind;
        _status.Text = text;
        var foreground = _uiSettings.GetColorValue(UIColorType.Foreground);
        _status.Foreground = new SolidColorBrush(StatusColor(
            foreground,
            IsDark(foreground)));
    }

    /// <summary>
    /// A light system foreground means the dark theme is on; the app's RequestedTheme is fixed at
    /// start, so it cannot tell.
    /// </summary>
    private static bool IsDark(Windows.UI.Color foreground)
    {
        // This is a weighted brightness with weights G 5, R 2, B 1, summing to 8, so the test is
        // whether the weighted mean exceeds 128. White gives 8 × 255 = 2040, which is greater than
        // 1024, so the result is dark. Black gives 0, and mid grey 128 gives exactly 1024, which
        // is not greater, so both count as light.
        return 5 * foreground.G + 2 * foreground.R + foreground.B > 8 * 128;
    }

    private async Task BrowseAsync()
    {
        try
        {
            var picker = new Windows.Storage.Pickers.FolderPicker
            {
                SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder,
            };
            picker.FileTypeFilter.Add("*");
            // A picker in a desktop window must be tied to the window's handle before it is shown.
            var handle = WindowNative.GetWindowHandle(this);
            InitializeWithWindow.Initialize(picker, handle);
            var folder = await picker.PickSingleFolderAsync();
            // A cancelled pick returns null and keeps the current folder.
            if (folder is not null)
            {
                _installDir = folder.Path;
                _pathText.Text = _installDir;
                RefreshInstalledVersion();
            }
        }
        catch (Exception ex)
        {
            // Picker errors are logged and also shown in the status line; the chosen folder stays
            // unchanged.
            Program.Log("folder picker failed: " + ex);
            SetStatus(ex.Message, StatusKind.Error);
        }
    }

    /// <summary>
    /// The one button serves as Install, Retry and Finish. The guards ignore re-entry while
    /// running, close the window once done, and refuse to start without a payload or a folder.
    /// </summary>
    private async Task InstallAsync()
    {
        if (_installing)
        {
            return;
        }

        if (_done)
        {
            Close();
            return;
        }

        if (!_payloadOk)
        {
            SetStatus(_text.PayloadMissing, StatusKind.Error);
            return;
        }

        if (string.IsNullOrWhiteSpace(_installDir))
        {
            // The status is the failed prefix followed by the install-location label, pointing the
            // user at the empty path.
            SetStatus(_text.StatusFailed + _text.InstallLocation, StatusKind.Error);
            return;
        }

        // The folder is reread so the confirmation reflects what is on disk now, not what it held
        // at the last browse.
        RefreshInstalledVersion();
        // A confirmation is asked only when the folder already has files. Cancelling returns
        // before any state changes.
        if (_installedFiles && !await ConfirmVersionChangeAsync())
        {
            return;
        }

        _installing = true;
        SetBusy(true);
        SetStatus(_text.StatusPreparing, StatusKind.Normal);

        // Progress<T> captures the UI synchronisation context when it is created, so this callback
        // runs on the UI thread and may touch controls even though Installer.Run reports from a
        // worker thread.
        var progress = new Progress<InstallProgress>(p =>
        {
            // ActualWidth is 0 until layout has run, so fall back to the track's fixed Width.
            // For example, 45% of 360 gives a fill 162 wide.
            var width = _progressTrack.ActualWidth;
            if (width <= 0)
            {
                width = _progressTrack.Width;
            }
            _progressFill.Width = width * p.Percent / 100.0;
            // During extraction the percentage is appended, formatted without decimals.
            var phase = p.Phase switch
            {
                InstallPhase.Extracting => _text.StatusExtracting + " " + p.Percent.ToString("0") + "%",
                InstallPhase.Shortcuts => _text.StatusShortcuts,
                _ => _text.StatusPreparing,
            };
            SetStatus(phase, StatusKind.Normal);
        });

        try
        {
            // The settings are copied to locals so the background task works on the values fixed
            // at start and never reads fields the UI thread can change. No cancellation is
            // offered.
            var installDir = _installDir;
            var desktopShortcut = _desktopShortcut;
            var startMenuShortcut = _startMenuShortcut;
            var result = await Task.Run(() => Installer.Run(installDir, desktopShortcut, startMenuShortcut, progress, CancellationToken.None));
            // Execution resumes on the UI thread after the await. `_done` is set before
            // SetBusy(false) so the inputs stay disabled while the button stays enabled as Finish.
            _done = true;
            _installing = false;
            SetBusy(false);
            _installButton.Content = _text.FinishButton;
            // If the installer reports that shortcuts were not created, the warning is appended to
            // an otherwise successful status.
            SetStatus(_text.StatusDone + (result.ShortcutsCreated ? "" : " " + _text.ShortcutWarning),
                StatusKind.Success);

            if (_launchAfter)
            {
                // Launch uses the captured directory, matching the one that was installed. The
                // install has already succeeded, so a launch failure is added to the status
                // without offering a retry, and the button stays Finish.
                try
                {
                    Installer.Launch(installDir);
                }
                catch (Exception ex)
                {
                    Program.Log("launch failed: " + ex);
                    SetStatus(_status.Text + " " + ex.Message, StatusKind.Error);
                }
            }
        }
        catch (Exception ex)
        {
            // `_done` stays false, so SetBusy(false) re-enables every input and the next click
            // runs the whole install again.
            Program.Log("install failed: " + ex);
            _installing = false;
            SetBusy(false);
            _installButton.Content = _text.RetryButton;
            // A missing payload shows the localised message; any other exception shows its own
            // message.
            var detail = ex is PayloadMissingException ? _text.PayloadMissing : ex.Message;
            SetStatus(_text.StatusFailed + detail, StatusKind.Error);
        }
    }

    /// <summary>
    /// The version can be null while files exist, meaning the folder holds an install whose version
    /// could not be read.
    /// </summary>
    private void RefreshInstalledVersion()
    {
        _installed = Installer.ReadInstalledVersion(_installDir);
        _installedFiles = Installer.HasInstalledFiles(_installDir);
        UpdateVersionText();
    }

    private void UpdateVersionText()
    {
        // There are three cases: a known version shows its name, files without a version show the
        // unknown text, and an empty folder shows not installed. The result reads as installed
        // label, current value, an arrow, the new-version label, then for example 1.3.0.
        var current = _installed?.Name ?? (_installedFiles ? _text.UnknownVersion : _text.NotInstalled);
        _versionText.Text = _text.InstalledVersionLabel + " " + current + " → " + _text.NewVersionLabel + " " + _version;
    }

    /// <summary>
    /// Picks the dialog wording from the sign of CompareVersions(installed, bundled). A negative
    /// result is an update, a positive one is a downgrade, and zero, an unreadable installed
    /// version or an unknown bundle all give overwrite. Each prompt is formatted with the installed
    /// text as argument 0 and the new version as argument 1.
    /// </summary>
    private async Task<bool> ConfirmVersionChangeAsync()
    {
        var installedText = _installed?.Name ?? _text.UnknownVersion;
        string title;
        string message;
        string action;
        if (_installed is null)
        {
            title = _text.OverwriteTitle;
            message = string.Format(_text.OverwritePrompt, installedText, _version);
            action = _text.OverwriteAction;
        }
        else
        {
            var compare = _bundled is null ? 0 : Installer.CompareVersions(_installed, _bundled);
            if (compare < 0)
            {
                title = _text.UpdateTitle;
                message = string.Format(_text.UpdatePrompt, installedText, _version);
                action = _text.UpdateAction;
            }
            else if (compare > 0)
            {
                title = _text.DowngradeTitle;
                message = string.Format(_text.DowngradePrompt, installedText, _version);
                action = _text.DowngradeAction;
            }
            else
            {
                title = _text.OverwriteTitle;
                message = string.Format(_text.OverwritePrompt, installedText, _version);
                action = _text.OverwriteAction;
            }
        }

        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = action,
            CloseButtonText = _text.CancelAction,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = _root.XamlRoot,
        };
        var result = await dialog.ShowAsync();
        // Only the primary button confirms; the close button or dismissing the dialog counts as
        // cancel.
        return result == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Inputs are enabled only when neither busy nor done. The install button is disabled only
    /// while busy and not done, so after success it remains clickable as Finish. The progress bar
    /// is visible only while busy and restarts from zero width on each run.
    /// </summary>
    private void SetBusy(bool busy)
    {
        _languageBox.IsEnabled = !busy && !_done;
        _browseButton.IsEnabled = !busy && !_done;
        _launchToggle.IsHitTestVisible = !busy && !_done;
        _desktopToggle.IsHitTestVisible = !busy && !_done;
        _startMenuToggle.IsHitTestVisible = !busy && !_done;
        _installButton.IsEnabled = !busy || _done;
        _progressTrack.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        _progressFill.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        if (busy)
        {
            _progressFill.Width = 0;
            _installButton.Content = _text.Installing;
        }
    }
}
