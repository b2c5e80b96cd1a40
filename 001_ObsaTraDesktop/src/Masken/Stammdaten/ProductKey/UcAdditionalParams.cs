/*
 * Builds a settings window in code for the key held by a KeyComponentsAssembly, shows it, and
 * returns only after the window closes. Every checkbox and text box writes straight into that key
 * as it changes, so there is nothing to confirm or roll back: closing the window keeps every edit.
 * Rows go into a three-column grid under one shared row counter, through the local add helper for
 * label-and-checkbox rows and through inline code for the time fields, the credit option and the
 * lock header. With an active window the form is a dialog over it; otherwise it is a plain window
 * awaited through its Closed event.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{

    public static class UcAdditionalParams
    {
        /// <summary>
        /// When set, ZeigeAsync returns at once without building or showing anything, so the key
        /// stays unchanged.
        /// </summary>
        public static bool OhneFenster { get; set; }

        /// <summary>
        /// Erzeugt ein Fenster und zeigt darin die Inhalte an.
        /// </summary>
        public static async Task ZeigeAsync(KeyComponentsAssembly kca)
        {
            if (OhneFenster) return;

            Key key = kca.Key;

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto"),
                Margin = new Thickness(8),
            };

            // Index of the next grid row; every row-building step adds a RowDefinition and then
            // increments this, otherwise later controls would land on the same row.
            int zeile = 0;

            // Appends one row with the label in column 0 and a checkbox in column 1, passing each
            // new checked state to setzen; a null state is passed as false. With sichtbar false
            // both controls are hidden, but the row and counter still advance, leaving an Auto row
            // with no visible content.
            void add(string text, bool wert, Action<bool> setzen, bool sichtbar = true)
            {
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

                var lbl = new TextBlock
                {
                    Text = text,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(3),
                    IsVisible = sichtbar,
                };
                Grid.SetRow(lbl, zeile);

                var chk = new CheckBox
                {
                    IsChecked = wert,
                    Margin = new Thickness(3),
                    MinHeight = 0,
                    IsVisible = sichtbar,
                };
                Grid.SetRow(chk, zeile);
                Grid.SetColumn(chk, 1);

                chk.IsCheckedChanged += (_, _) => setzen(chk.IsChecked == true);

                grid.Children.Add(lbl);
                grid.Children.Add(chk);

                zeile++;
            }

            add(Ausgabetexte.BreakfastMode, key.BreakfastMode, v => key.BreakfastMode = v, MuxKey.SupporsBreakfastMode(key.Type));

            // Both time boxes are created before the Timelimit row so its callback can enable and
            // disable them; they start enabled only if the limitation is already active.
            var edtFrei = new TextBox { Text = key.TimeEnabled, Width = 60, Margin = new Thickness(3), IsEnabled = key.TimeLimitationActive };
            var edtBis = new TextBox { Text = key.TimeDisabled, Width = 60, Margin = new Thickness(3), IsEnabled = key.TimeLimitationActive };

            // Turning the limitation off resets the window on the key and copies the reset values
            // back into the boxes, which the TextChanged handlers then write into the key again.
            void LaufzeitbeschraenkungAktivieren(bool v)
            {
                key.TimeLimitationActive = v;
                edtFrei.IsEnabled = v;
                edtBis.IsEnabled = v;

                if (!v)
                {
                    key.ResetTimeLimitationWindow();
                    edtFrei.Text = key.TimeEnabled;
                    edtBis.Text = key.TimeDisabled;
                }
            }

            add(Ausgabetexte.Timelimit, key.TimeLimitationActive, LaufzeitbeschraenkungAktivieren);

            // These handlers are attached after the boxes get their initial Text, so building the
            // form writes nothing back into the key.
            edtFrei.TextChanged += (a, b) => key.TimeEnabled = edtFrei.Text;
            edtBis.TextChanged += (a, b) => key.TimeDisabled = edtBis.Text;

            // Labels go to column 1 and boxes to column 2, so the two time rows line up under the
            // Timelimit checkbox while column 0 stays empty.
            foreach (var zeitedt in new[] { (Ausgabetexte.FreeFrom, edtFrei), (Ausgabetexte.Until, edtBis) })
            {
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                var (text, edt) = zeitedt;

                var lbl = new TextBlock
                {
                    Text = text,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(3),
                };
                Grid.SetRow(lbl, zeile);
                Grid.SetColumn(lbl, 1);

                grid.Children.Add(lbl);

                Grid.SetRow(edt, zeile);
                Grid.SetColumn(edt, 2);
                grid.Children.Add(edt);

                zeile++;
            }

            // Duplikat auf Guthaben
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            // The credit option uses the checkbox's own content as its text and spans all three
            // columns; for key types without support it is hidden but still uses a row index.
            var dup = new CheckBox
            {
                Content = Ausgabetexte.DuplicateToCredit,
                IsChecked = kca.Key.DuplicateToCredit,
                Margin = new Thickness(3),
                MinHeight = 0,
                IsVisible = MuxKey.SupportsDuplicateToCredit(kca.Key.Type),
            };
            Grid.SetRow(dup, zeile);
            Grid.SetColumnSpan(dup, 3);

            dup.IsCheckedChanged += (_, _) => key.DuplicateToCredit = dup.IsChecked == true;

            grid.Children.Add(dup);

            zeile++;

            // Sperren
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            // Header above the lock rows; the larger top margin separates it from the options
            // above, and it wraps at 380 so it cannot widen the window.
            var lblHdr = new TextBlock
            {
                Text = Ausgabetexte.LocksOnlyForMainView,
                FontWeight = FontWeight.Bold,
                Margin = new Thickness(3,12,3,3),
                TextWrapping=TextWrapping.Wrap,
                MaxWidth = 380,
            };
            
            Grid.SetRow(lblHdr, zeile);
            Grid.SetColumnSpan(lblHdr, 3);
            grid.Children.Add(lblHdr);
            zeile++;

            add(Ausgabetexte.UserDisallowed, key.UserDisallowed, v => key.UserDisallowed = v);
            add(Ausgabetexte.ManagerDisallowed, key.ManagerDisallowed, v => key.ManagerDisallowed = v);
            add(Ausgabetexte.CleaningDisallowed, key.CleaningDisallowed, v => key.CleaningDisallowed = v);
            add(Ausgabetexte.PredrawWaiterDisallowed, key.PredrawWaiterDisallowed, v => key.PredrawWaiterDisallowed = v);
            add(Ausgabetexte.DebitWaiterDisallowed, key.DebitWaiterDisallowed, v => key.DebitWaiterDisallowed = v);
            add(Ausgabetexte.SelfServiceDefaultDisallowed, key.SelfServiceDefaultDisallowed, v => key.SelfServiceDefaultDisallowed = v);
            add(Ausgabetexte.SelfServiceNotDefaultDisallowed, key.SelfServiceNotDefaultDisallowed, v => key.SelfServiceNotDefaultDisallowed = v);
            // This row is visible only where MuxKey.EnableVariableAmountAllowed returns true for
            // the key type.
            add(Ausgabetexte.VariableAmountAllowed, key.VariableAmountAllowed, v => key.VariableAmountAllowed = v, MuxKey.EnableVariableAmountAllowed(key.Type));

            var fenster = new Window
            {
                Title = V2Texte.MK_Benutzerrechte,
                SizeToContent = SizeToContent.WidthAndHeight,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FontSize = Farbschemata.HauptGroesse,
                ShowInTaskbar = false,
                Background = new SolidColorBrush(Color.Parse("#E1E1E1")),
            };

            // Being both default and cancel, Enter and Escape both trigger Click, which only
            // closes the window; changes already applied remain.
            var btn = new Button
            {
                Content = Ausgabetexte.Ok,
                Width = 90,
                Height = 28,
                IsDefault = true,
                IsCancel = true,
                Classes = { "taltanorKnopf" },
                HorizontalContentAlignment = HorizontalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(8),
            };

            btn.Click += (a, b) => fenster.Close();

            fenster.Content = new UserControl
            {
                Classes = { "maske" },
                Content = new StackPanel
                {
                    Children = { grid, btn }
                }
            };

            // ShowDialog needs an owner window, so without one the else branch waits for closing
            // itself, giving callers the same completion in both cases.
            Window besitzer = ConfirmationForm.AktivesFenster();
            if (besitzer != null)
            {
                await fenster.ShowDialog(besitzer);
            }
            else
            {
                // Without an owner the window is shown and awaited until it closes, as the dialogs do.
                TaskCompletionSource zu = new TaskCompletionSource();
                // Hooked before Show, so the close cannot happen before the completion source is
                // listening.
                fenster.Closed += (_, _) => zu.TrySetResult();
                fenster.Show();
                await zu.Task;
            }
        }
    }
}
