/*
 * Shows a modal upsell window in the free build and reports which action the user picked. Show
 * builds the whole layout in code from a per-language string table, blocks in ShowDialog, and then
 * opens a purchase page in the default browser with tracking query parameters for the two buy
 * choices. Each clickable element's handler writes a captured local Choice and closes the window,
 * and Show reads that local only after the dialog returns. HitLockedZone is a separate helper that
 * callers use to map a mouse click onto one of several named elements.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace VideoTrimmerWPF
{
    /// <summary>
    /// Multilingual upsell message for the free build — informs about the Pro
    /// features with a detailed feature list and buy/key/postpone actions.
    /// </summary>
    internal static class UpsellDialog
    {
        private const string AllAccessUrl = "https://buy.stripe.com/YOUR_ALL_ACCESS_LINK";

        /// <summary>
        /// Language code to string table, where each language holds the same seven keys: head,
        /// feature, buy, all, key, later and note. The head and feature entries take one {0}
        /// argument, which is filled with the app name or the feature name.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> S =
            new Dictionary<string, Dictionary<string, string>>
            {
                ["sk"] = new Dictionary<string, string>
                {
                    ["head"] = "Odomknite {0} Pro",
                    ["feature"] = "Funkcia „{0}“ je súčasťou Pro.",
                    ["buy"] = "Odomknúť Pro — €8.99",
                    ["all"] = "All-Access — všetkých 7 appiek za €24.99",
                    ["key"] = "Už mám licenčný kľúč",
                    ["later"] = "Teraz nie",
                    ["note"] = "Jednorazová platba · bez predplatného · 30-dňová záruka vrátenia peňazí",
                },
                ["en"] = new Dictionary<string, string>
                {
                    ["head"] = "Unlock {0} Pro",
                    ["feature"] = "“{0}” is part of Pro.",
                    ["buy"] = "Unlock Pro — €8.99",
                    ["all"] = "All-Access — all 7 apps for €24.99",
                    ["key"] = "I already have a license key",
                    ["later"] = "Not now",
                    ["note"] = "One-time payment · no subscription · 30-day money-back guarantee",
                },
                ["cz"] = new Dictionary<string, string>
                {
                    ["head"] = "Odemkněte {0} Pro",
                    ["feature"] = "Funkce „{0}“ je součástí Pro.",
                    ["buy"] = "Odemknout Pro — €8.99",
                    ["all"] = "All-Access — všech 7 aplikací za €24.99",
                    ["key"] = "Už mám licenční klíč",
                    ["later"] = "Teď ne",
                    ["note"] = "Jednorázová platba · bez předplatného · 30denní záruka vrácení peněz",
                },
                ["de"] = new Dictionary<string, string>
                {
                    ["head"] = "{0} Pro freischalten",
                    ["feature"] = "„{0}“ ist Teil von Pro.",
                    ["buy"] = "Pro freischalten — 8,99 €",
                    ["all"] = "All-Access — alle 7 Apps für 24,99 €",
                    ["key"] = "Ich habe bereits einen Lizenzschlüssel",
                    ["later"] = "Jetzt nicht",
                    ["note"] = "Einmalzahlung · kein Abo · 30 Tage Geld-zurück-Garantie",
                },
            };

        /// <summary>
        /// An unknown language falls back to English, so L("fr", "later") returns "Not now". A key
        /// missing from the chosen table throws, so any new key must be added to every language.
        /// </summary>
        private static string L(string lang, string key) =>
            (S.TryGetValue(lang, out var d) ? d : S["en"])[key];

        /// <summary>
        /// None is the result when the window is closed with "later" or the title-bar close button,
        /// since neither sets a value.
        /// </summary>
        public enum Choice { None, BuyPro, BuyAllAccess, HaveKey }

        /// <summary>Maps a click position to a visible click-zone id, or null.</summary>
        public static string HitLockedZone(
            MouseButtonEventArgs e,
            IEnumerable<(FrameworkElement element, string id)> zones)
        {
            // Zones are tested in enumeration order and the first hit wins, so overlapping
            // elements should be listed front-most first.
            foreach (var (el, id) in zones)
            {
                // Null, hidden and zero-width elements are skipped, so collapsed controls can
                // never claim a click.
                if (el == null || !el.IsVisible || el.ActualWidth <= 0) continue;
                var p = e.GetPosition(el);
                // The bounds are inclusive and in element-relative coordinates. On a 100×20
                // element, a click at (100, 20) is a hit, while one at (-1, 5) is not.
                if (p.X >= 0 && p.Y >= 0 && p.X <= el.ActualWidth && p.Y <= el.ActualHeight)
                    return id;
            }
            return null;
        }

        public static Choice Show(Window owner, string lang, string appName, string utmCampaign,
                                  string buyProUrl, IReadOnlyList<string> features,
                                  string highlight, string utmContent)
        {
            // Captured by every click handler below; each handler sets it before closing so the
            // value is final when ShowDialog returns.
            var choice = Choice.None;
            var dlg = new Window
            {
                Title = appName + " Pro",
                Width = 440,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = owner,
                Background = (Brush)Application.Current.Resources["ThemeBg"],
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12.5,
            };

            var stack = new StackPanel { Margin = new Thickness(22, 18, 22, 18) };
            var head = new TextBlock
            {
                Text = string.Format(L(lang, "head"), appName),
                FontSize = 17,
                FontWeight = FontWeights.Bold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 6),
            };
            // A resource reference rather than a fixed brush, so the text colour follows a theme
            // change while the window is open.
            head.SetResourceReference(TextBlock.ForegroundProperty, "ThemeText");
            stack.Children.Add(head);

            // When highlight is null, the "feature" line is left out and no list row is
            // emphasised.
            if (highlight != null)
            {
                var feat = new TextBlock
                {
                    Text = string.Format(L(lang, "feature"), highlight),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 4),
                };
                feat.SetResourceReference(TextBlock.ForegroundProperty, "ThemeText2");
                stack.Children.Add(feat);
            }

            var listPanel = new StackPanel { Margin = new Thickness(0, 10, 0, 14) };
            foreach (string f in features)
            {
                // Matching is exact string equality, so highlight must equal one of the entries in
                // features for that row to be shown in SemiBold with the primary text colour.
                bool isHighlight = f == highlight;
                var row = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 3, 0, 3),
                    FontWeight = isHighlight ? FontWeights.SemiBold : FontWeights.Normal,
                };
                row.Inlines.Add(new Run("✓  ")
                {
                    Foreground = new SolidColorBrush(Color.FromRgb(0x16, 0xA3, 0x4A)),
                    FontWeight = FontWeights.Bold,
                });
                row.Inlines.Add(new Run(f));
                row.SetResourceReference(TextBlock.ForegroundProperty, isHighlight ? "ThemeText" : "ThemeText2");
                listPanel.Children.Add(row);
            }
            stack.Children.Add(listPanel);

            var buy = new Button
            {
                Content = L(lang, "buy"),
                Height = 40,
                FontSize = 14,
                Style = (Style)owner.FindResource("PrimaryBtn"),
            };
            buy.Click += (_, _) => { choice = Choice.BuyPro; dlg.Close(); };
            stack.Children.Add(buy);

            var all = new Button
            {
                Content = L(lang, "all"),
                Height = 36,
                Margin = new Thickness(0, 8, 0, 0),
                Style = (Style)owner.FindResource("SecBtn"),
            };
            all.Click += (_, _) => { choice = Choice.BuyAllAccess; dlg.Close(); };
            stack.Children.Add(all);

            var note = new TextBlock
            {
                Text = L(lang, "note"),
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 12),
            };
            note.SetResourceReference(TextBlock.ForegroundProperty, "ThemeText3");
            stack.Children.Add(note);

            // The first column takes the remaining width for the license-key link, and the Auto
            // column keeps the "later" button at its natural size on the right.
            var row2 = new Grid();
            row2.ColumnDefinitions.Add(new ColumnDefinition());
            row2.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var haveKey = new TextBlock
            {
                Text = L(lang, "key"),
                FontSize = 12,
                Cursor = Cursors.Hand,
                TextDecorations = TextDecorations.Underline,
                VerticalAlignment = VerticalAlignment.Center,
            };
            haveKey.SetResourceReference(TextBlock.ForegroundProperty, "ThemeText2");
            // The license-key link is a TextBlock rather than a Button, so it reacts to the left
            // mouse button being released instead of a Click event.
            haveKey.MouseLeftButtonUp += (_, _) => { choice = Choice.HaveKey; dlg.Close(); };
            row2.Children.Add(haveKey);

            var later = new Button
            {
                Content = L(lang, "later"),
                Height = 30,
                Style = (Style)owner.FindResource("SecBtn"),
            };
            // Closes without setting choice, so Show returns None and opens no page.
            later.Click += (_, _) => dlg.Close();
            Grid.SetColumn(later, 1);
            row2.Children.Add(later);

            stack.Children.Add(row2);
            dlg.Content = stack;
            // Blocks until the window closes; everything below runs only after the user has
            // chosen.
            dlg.ShowDialog();

            // With utmCampaign "trim" and utmContent null, this produces
            // "?utm_source=app&utm_medium=upsell&utm_campaign=trim&utm_content=button". Because
            // the string starts with "?", buyProUrl is expected to have no query string of its
            // own.
            string utmParams = $"?utm_source=app&utm_medium=upsell" +
                               $"&utm_campaign={utmCampaign}&utm_content={utmContent ?? "button"}";
            // Only the two buy choices open a page. HaveKey and None are just returned for the
            // caller to handle.
            if (choice == Choice.BuyPro) Open(buyProUrl + utmParams);
            if (choice == Choice.BuyAllAccess) Open(AllAccessUrl + utmParams);
            return choice;
        }

        private static void Open(string url)
        {
            // UseShellExecute lets the shell pass the URL to the default browser. Any exception
            // from starting the process is discarded, so Show still returns the choice.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch { }
        }
    }
}
