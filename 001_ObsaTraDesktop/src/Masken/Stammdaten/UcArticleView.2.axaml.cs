/*
 * Builds the article form in code: a labelled field grid bound to data-context properties, an
 * image panel with load button and size radio options, and a read-only key grid, then registers
 * the name field under "edtName" so lookups by name find it.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Styling;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.BarCodes;
using ObsaTra.Desktop.Klassen;
using ObsaTra.Desktop.Masken.Auswahl;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model.Extensions;
using ObsaTra.Model.Data;
using ObsaTra.Stapler.Desktop.Peripherie;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Xml.Schema;
using Avalonia;
using Avalonia.Platform.Storage;

namespace ObsaTra.Desktop.Masken.Stammdaten;

public partial class UcArticleView : MaskeView
{
    /// <summary>
    /// Null until InitializeComponent assigns it.
    /// </summary>
    private TextBox edtName = null!;

    /// <summary>
    /// The local helpers place each control by row and column and bind visibility only when a path
    /// is given, so rows without one always show.
    /// </summary>
    private void InitializeComponent()
    {
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("lbl"))
        {
            Setters =
            {
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(Layoutable.MarginProperty, new Thickness(3, 0, 6, 0))
            }
        });
        Styles.Add(new Style(x => Selectors.Or(x.OfType<TextBox>().Class("feld"), x.OfType<ComboBox>().Class("feld")))
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new Thickness(3, 3, 3, 3)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
            }
        });

        var hauptPanel = new StackPanel
        {
            Margin = new Thickness(2, 2, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        Content = hauptPanel;
        hauptPanel.Bind(Visual.IsVisibleProperty, new Binding("IstSichtbar"));

        var aussenGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("550,Auto") };
        hauptPanel.Children.Add(aussenGrid);

        var felder = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("99,263,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto"),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        aussenGrid.Children.Add(felder);

        felder.Children.Add(Beschriftung(0, "TextName", null, "Name"));
        edtName = Eingabe(0, "Name", "MaxLaengeName", null, false);
        edtName.Name = "edtName";
        felder.Children.Add(edtName);

        felder.Children.Add(Beschriftung(1, "TextNummer", null, "Nummer"));
        var nummerPanel = new StackPanel { Orientation = Orientation.Horizontal };
        Grid.SetRow(nummerPanel, 1);
        Grid.SetColumn(nummerPanel, 1);
        nummerPanel.Children.Add(Zahlenfeld("Nummer"));
        var nummerFehler = new Image { Width = 16, Height = 16, Margin = new Thickness(2, 0, 2, 0) };
        nummerFehler.Bind(Visual.IsVisibleProperty, new Binding("NummerVergeben"));
        nummerFehler.Bind(ToolTip.TipProperty, new Binding("NummerHinweis"));
        nummerFehler.Bind(Image.SourceProperty, Bildquelle("Error_On_16px"));
        nummerPanel.Children.Add(nummerFehler);
        felder.Children.Add(nummerPanel);

        var zusatz = new CheckBox { Margin = new Thickness(6, 0, 0, 0) };
        Grid.SetRow(zusatz, 1);
        Grid.SetColumn(zusatz, 2);
        zusatz.Classes.Add("taltanor");
        zusatz.Bind(CheckBox.IsCheckedProperty, new Binding("ZusatzAktiv"));
        zusatz.Bind(CheckBox.ContentProperty, new Binding("TextZusatz"));
        zusatz.Bind(CheckBox.BackgroundProperty, Markierung("Zusatz"));
        zusatz.Bind(Visual.IsVisibleProperty, new Binding("ErweitertSichtbar"));
        felder.Children.Add(zusatz);

        felder.Children.Add(Beschriftung(2, "TextZusatz", "ZusatzAktiv", null));
        var zusatzPanel = new StackPanel { Orientation = Orientation.Horizontal };
        Grid.SetRow(zusatzPanel, 2);
        Grid.SetColumn(zusatzPanel, 1);
        Grid.SetColumnSpan(zusatzPanel, 2);
        zusatzPanel.Bind(Visual.IsVisibleProperty, new Binding("ZusatzAktiv"));
        zusatzPanel.Children.Add(Zahlenfeld("ZusatzWert"));
        var zusatzEinheit = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        zusatzEinheit.Bind(TextBlock.TextProperty, new Binding("TextZusatzEinheit"));
        zusatzPanel.Children.Add(zusatzEinheit);
        felder.Children.Add(zusatzPanel);

        felder.Children.Add(Beschriftung(3, "TextKategorie", "ErweitertSichtbar", "Kategorie"));
        felder.Children.Add(Auswahl(3, "ErweitertSichtbar", "Kategorien", "Kategorie", "Bezeichnung"));

        felder.Children.Add(Beschriftung(4, "TextWarengruppe", "WarengruppeSichtbar", "Warengruppe"));
        felder.Children.Add(Auswahl(4, "WarengruppeSichtbar", "Warengruppen", "Warengruppe", "Name"));
        felder.Children.Add(Hinzufuegen(4, "WarengruppeSichtbar", Warengruppe_Click));

        felder.Children.Add(Beschriftung(5, "TextGetraenkegruppe", "GetraenkegruppeSichtbar", null));
        felder.Children.Add(Auswahl(5, "GetraenkegruppeSichtbar", "Getraenkegruppen", "Getraenkegruppe", "Name"));
        felder.Children.Add(Hinzufuegen(5, "GetraenkegruppeSichtbar", Getraenkegruppe_Click));

        felder.Children.Add(Beschriftung(6, "TextBeschreibung", null, "Beschreibung"));
        felder.Children.Add(Eingabe(6, "Beschreibung", "MaxLaengeText", null, false));

        felder.Children.Add(Beschriftung(7, "TextBemerkung", null, "Bemerkung"));
        felder.Children.Add(Eingabe(7, "Bemerkung", "MaxLaengeText", null, false));

        felder.Children.Add(Beschriftung(8, "TextKurzname", "ErweitertSichtbar", "Kurzname"));
        felder.Children.Add(Eingabe(8, "Kurzname", "MaxLaengeName", "ErweitertSichtbar", false));

        felder.Children.Add(Beschriftung(9, "TextBarcode", "KasseSichtbar", "Barcode"));
        felder.Children.Add(Eingabe(9, "Barcode", null, "KasseSichtbar", false));

        felder.Children.Add(Beschriftung(10, "TextPreis", "KasseSichtbar", "Preis"));
        felder.Children.Add(Eingabe(10, "Preis", null, "KasseSichtbar", true));

        felder.Children.Add(Beschriftung(11, "TextEinkaufspreis", "KasseSichtbar", "Einkaufspreis"));
        felder.Children.Add(Eingabe(11, "Einkaufspreis", null, "KasseSichtbar", true));

        felder.Children.Add(Beschriftung(12, "TextMenge", "KasseSichtbar", "Menge"));
        felder.Children.Add(Eingabe(12, "Menge", null, "KasseSichtbar", true));

        felder.Children.Add(Beschriftung(13, "TextInhalt", "KasseSichtbar", "Inhalt"));
        felder.Children.Add(Eingabe(13, "Inhalt", null, "KasseSichtbar", true));

        var bildPanel = new StackPanel { Margin = new Thickness(0, 29, 0, 0) };
        Grid.SetColumn(bildPanel, 1);
        bildPanel.Bind(Visual.IsVisibleProperty, new Binding("BildSichtbar"));

        var bild = new Image { Stretch = Stretch.Uniform };
        bild.Bind(Image.SourceProperty, new Binding("Bild"));
        bildPanel.Children.Add(new Border
        {
            Width = 200,
            Height = 200,
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = bild
        });

        var bildInfo = new TextBlock { Margin = new Thickness(6, 6, 0, 0) };
        bildInfo.Bind(TextBlock.TextProperty, new Binding("BildInfo"));
        bildPanel.Children.Add(bildInfo);

        var ladenSymbol = new Image { Width = 16, Height = 16 };
        ladenSymbol.Bind(Image.SourceProperty, Bildquelle("Edit_On_16px"));
        var ladenText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0)
        };
        Grid.SetColumn(ladenText, 1);
        ladenText.Bind(TextBlock.TextProperty, new Binding("TextBildLaden"));
        var ladenInhalt = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        ladenInhalt.Children.Add(ladenSymbol);
        ladenInhalt.Children.Add(ladenText);
        var bildLaden = new Button
        {
            Width = 163,
            Height = 25,
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Content = ladenInhalt
        };
        bildLaden.Classes.Add("taltanorKnopf");
        bildLaden.Click += BildLaden_Click;
        bildPanel.Children.Add(bildLaden);

        var groessenAuswahl = new StackPanel { Margin = new Thickness(6, 4, 6, 4) };
        foreach (var groesse in new[] { "200", "400", "600", "800", "1000" })
        {
            var option = new RadioButton
            {
                GroupName = "bildgroesse",
                Content = groesse + " x " + groesse,
                Tag = groesse
            };
            option.Classes.Add("taltanor");
            if (groesse == "200")
                option.IsChecked = true;
            option.IsCheckedChanged += Groesse_Changed;
            groessenAuswahl.Children.Add(option);
        }
        var groessenRahmen = new Border
        {
            Width = 163,
            Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            BorderBrush = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0xFFDCDCDC),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(2),
            Child = groessenAuswahl
        };
        groessenRahmen.Bind(Visual.IsVisibleProperty, new Binding("BildGroesseSichtbar"));
        bildPanel.Children.Add(groessenRahmen);
        aussenGrid.Children.Add(bildPanel);

        var tastenGrid = new DataGrid
        {
            Width = 545,
            Height = 76,
            Margin = new Thickness(3, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            IsReadOnly = true,
            HeadersVisibility = DataGridHeadersVisibility.All,
            RowHeaderWidth = 40,
            ColumnHeaderHeight = 20,
            AutoGenerateColumns = false,
            BorderThickness = new Thickness(0),
            Background = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0xFFABABAB)
        };
        tastenGrid.Classes.Add("taltanor");
        tastenGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("Tasten"));
        tastenGrid.Bind(Visual.IsVisibleProperty, new Binding("TastenSichtbar"));
        tastenGrid.Columns.Add(Textspalte("TextTastatur", "Tastatur", 80));
        tastenGrid.Columns.Add(Textspalte("TextSeite", "Seite", 40));
        var positionKopf = new TextBlock { TextWrapping = TextWrapping.NoWrap };
        positionKopf.Bind(TextBlock.TextProperty, new Binding("TextPosition"));
        tastenGrid.Columns.Add(new DataGridTextColumn
        {
            Binding = new Binding("Position"),
            Width = new DataGridLength(80),
            Header = positionKopf
        });
        tastenGrid.Columns.Add(Textspalte("TextBezeichnung", "Bezeichnung", 100));
        tastenGrid.Columns.Add(Textspalte("TextZeile", "Zeile", 50));
        tastenGrid.Columns.Add(Textspalte("TextSpalte", "Spalte", 50));
        var farbSpalte = new DataGridTemplateColumn
        {
            Width = new DataGridLength(70),
            CellTemplate = new FuncDataTemplate<object>((taste, _) =>
            {
                var farbFeld = new Rectangle();
                farbFeld.Bind(Shape.FillProperty, new Binding("Farbe"));
                return farbFeld;
            })
        };
        farbSpalte.Bind(DataGridColumn.HeaderProperty, new Binding("TextFarbe"));
        tastenGrid.Columns.Add(farbSpalte);
        hauptPanel.Children.Add(tastenGrid);

        var namen = new NameScope();
        namen.Register("edtName", edtName);
        NameScope.SetNameScope(this, namen);
        namen.Complete();

        TextBlock Beschriftung(int zeile, string textPfad, string? sichtbarPfad, string? markierung)
        {
            var beschriftung = new TextBlock();
            Grid.SetRow(beschriftung, zeile);
            beschriftung.Bind(TextBlock.TextProperty, new Binding(textPfad));
            beschriftung.Classes.Add("lbl");
            if (sichtbarPfad != null)
                beschriftung.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
            if (markierung != null)
                beschriftung.Bind(TextBlock.BackgroundProperty, Markierung(markierung));
            return beschriftung;
        }

        TextBox Eingabe(int zeile, string textPfad, string? maxLaengePfad, string? sichtbarPfad, bool schmal)
        {
            var eingabe = new TextBox();
            Grid.SetRow(eingabe, zeile);
            Grid.SetColumn(eingabe, 1);
            if (schmal)
            {
                eingabe.Width = 96;
                eingabe.HorizontalAlignment = HorizontalAlignment.Left;
            }
            eingabe.Classes.Add("taltanor");
            eingabe.Classes.Add("feld");
            eingabe.Bind(TextBox.TextProperty, new Binding(textPfad));
            if (maxLaengePfad != null)
                eingabe.Bind(TextBox.MaxLengthProperty, new Binding(maxLaengePfad));
            if (sichtbarPfad != null)
                eingabe.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
            return eingabe;
        }

        NumericUpDown Zahlenfeld(string wertPfad)
        {
            var zahl = new NumericUpDown
            {
                Width = 96,
                Margin = new Thickness(3),
                Minimum = 0,
                Maximum = int.MaxValue,
                FormatString = "0",
                Increment = 1
            };
            zahl.Classes.Add("taltanor");
            zahl.Bind(NumericUpDown.ValueProperty, new Binding(wertPfad));
            return zahl;
        }

        ComboBox Auswahl(int zeile, string sichtbarPfad, string listePfad, string auswahlPfad, string anzeigePfad)
        {
            var auswahl = new ComboBox { DisplayMemberBinding = new Binding(anzeigePfad) };
            Grid.SetRow(auswahl, zeile);
            Grid.SetColumn(auswahl, 1);
            auswahl.Classes.Add("taltanor");
            auswahl.Classes.Add("feld");
            auswahl.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
            auswahl.Bind(ComboBox.ItemsSourceProperty, new Binding(listePfad));
            auswahl.Bind(ComboBox.SelectedItemProperty, new Binding(auswahlPfad));
            return auswahl;
        }

        Button Hinzufuegen(int zeile, string sichtbarPfad, EventHandler<RoutedEventArgs> klick)
        {
            var symbol = new Image { Width = 16, Height = 16 };
            symbol.Bind(Image.SourceProperty, Bildquelle("Add_On_16px"));
            var knopf = new Button
            {
                Width = 44,
                Height = 23,
                Margin = new Thickness(6, 3, 3, 3),
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = symbol
            };
            Grid.SetRow(knopf, zeile);
            Grid.SetColumn(knopf, 2);
            knopf.Classes.Add("taltanorKnopf");
            knopf.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
            knopf.Click += klick;
            return knopf;
        }

        DataGridTextColumn Textspalte(string kopfPfad, string wertPfad, double breite)
        {
            var spalte = new DataGridTextColumn
            {
                Binding = new Binding(wertPfad),
                Width = new DataGridLength(breite)
            };
            spalte.Bind(DataGridColumn.HeaderProperty, new Binding(kopfPfad));
            return spalte;
        }

        Binding Markierung(string feld) =>
            new Binding("Markierungen." + feld) { Converter = MarkeBrushConverter.Instanz };

        Binding Bildquelle(string bildName) =>
            new Binding { Source = bildName, Converter = TaltanorBildConverter.Instanz };
    }
}
