/*
 * Lets the user either pick an existing domain element from a list or create a new one, and
 * returns the outcome as a DialogErgebnis paired with the picked element or null. Each public
 * method builds a list of display strings, passes it to ZeigeAsync and maps the returned index
 * back into the list it built, so the two lists must keep the same order. ZeigeAsync either
 * answers from the static FesteAuswahl without any UI, or builds a modal window whose combo box,
 * New button and Cancel button set a shared result before closing.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Masken.Schema;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.Masken.Auswahl;

public static class FrmAskNewDomainElement
{

    /// <summary>
    /// When set, the window is skipped: -2 means create new (Ok), an index within the offered texts
    /// selects that entry (Ja), and any other value cancels.
    /// </summary>
    public static int? FesteAuswahl { get; set; } = null;


    public static async Task<(DialogErgebnis, CircuitBoard?)> CircuitBoardAsync(List<CircuitBoard> providetDomainCircuitBoards)
    {
        DataLoader dl = DataLoaderFactory.Instance.GetDataLoader();
        short act = DataLoaderFactory.Instance.GetActiveModuleNr();

        // Keeps only boards whose CAN node bus ID has no circuit board yet in the active module;
        // the null-forgiving operator means every input board must have a CanNode.
        List<CircuitBoard> liste = (from x in providetDomainCircuitBoards where dl.GetCircuitBoardCtl().GetCircuitBoardByBusID(act, x.CanNode!.BusId) == null select x).ToList();


        var dr = await ZeigeAsync( (from x in liste select x.DisplayMember).ToList(), Ausgabetexte.SelectCanNodeFromDomain, Ausgabetexte.CreateNewCanNode);

        
        // The returned index points into the filtered liste, not into the caller's list, because
        // ZeigeAsync was given texts built from liste.
        return (dr.Item1, dr.Item1 == DialogErgebnis.Ja ? liste[dr.Item2] : null);
    }


    public static async Task<(DialogErgebnis, TapStartVenting?)> TapStartVentingAsync(List<TapStartVenting> providetTapStartVentings)
    {
        DataLoader dl = DataLoaderFactory.Instance.GetDataLoader();
        short act = DataLoaderFactory.Instance.GetActiveModuleNr();

        // Drops entries without an EmptyIndicator and those whose bus ID and number already have a
        // TapStartVenting in the active module.
        List<TapStartVenting> liste = (from x in providetTapStartVentings where x.EmptyIndicator != null && dl.GetTapStartVentingCtl().GetTapStartVenting(act, x.EmptyIndicator.BusId, x.EmptyIndicator.Number) == null select x).ToList();

        string ts = Ausgabetexte.FormConnectorEnum_TAP_START_VENTING;

        (DialogErgebnis de, int idx) = await ZeigeAsync((from x in liste select x.DisplayMember).ToList(), Ausgabetexte.Select + " " + ts, Ausgabetexte.New + " " + ts);

        return (de, de == DialogErgebnis.Ja ? liste[idx] : null);
    }


    public static async Task<(DialogErgebnis, EmptyIndicator?)> EmptyIndicatorAsync(List<EmptyIndicator> providedDomainEmptyIndicators)
    {
     
        // Nothing is filtered here, so the index maps straight back into the caller's list; each
        // text is prefixed with the element's module number.
        var dr = await ZeigeAsync((from x in providedDomainEmptyIndicators select Ausgabetexte.Modul + " " + x.ModuleNr.ToString() + ": " + x.DisplayMember).ToList(), Ausgabetexte.SelectEmptyIndicatorFromDomain, Ausgabetexte.CreateNewEmptyIndicator);
        

        return (dr.Item1, dr.Item1 == DialogErgebnis.Ja ? providedDomainEmptyIndicators[dr.Item2] : null);
    }

    /// <summary>
    /// Liste auswählen.
    /// </summary>
    /// <returns>1.: Eingegeben. 2.: Wohin eingegeben wurde.</returns>
    static async Task<(DialogErgebnis, int)> ZeigeAsync(List<string> texte, string lblSelect, string lblNew)
    {
        if (FesteAuswahl != null)
        {
            // Example: Vorgabe 1 with three texts gives (Ja, 1); Vorgabe 1 with no texts gives
            // (Abbrechen, -1).
            int erg = (int)FesteAuswahl;

            Console.WriteLine($"FrmAskNewDomainElement: '{lblSelect}' / '{lblNew}', Angebot [{string.Join("; ", texte)}], Vorgabe {erg}");

            if (erg == -2)
                return (DialogErgebnis.Ok, -1);
            else
            {
                if (erg >= 0 && erg < texte.Count)
                    return (DialogErgebnis.Ja, erg);
                else
                    return (DialogErgebnis.Abbrechen, -1);
            }

        } else { 

            // Without an owner the dialog is never shown, and the default cancel result below is
            // returned unchanged.
            Window? besitzer = DialogBesitzer.Fenster();


         

            // This default is kept whenever the window closes without a selection or New, such as
            // through Cancel, Escape (IsCancel) or the title bar.
            var ergebnis = (DialogErgebnis.Abbrechen, -1);



            Window fenster = new Window
            {
                Title = "FrmSelect",
                Width = 426,
                Height = 332,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FontSize = Farbschemata.HauptGroesse,
                ShowInTaskbar = false
            };


            ComboBox drp = new ComboBox
            {
                ItemsSource = texte,
                Width = 194,
                PlaceholderText = Ausgabetexte.PleaseSelect,
                Classes = { "taltanor" }
            };

            // Picking any item accepts it at once and closes the window. A SelectedIndex of -1, as
            // when the selection is cleared, is ignored.
            drp.SelectionChanged += (a, b) =>
            {
                if (drp.SelectedIndex >= 0)
                {
                    ergebnis = (DialogErgebnis.Ja, drp.SelectedIndex);
                    fenster.Close();
                }
            };


            Button btnNew = new Button
            {
                Content = Ausgabetexte.New,
                Width = 156,
                Height = 37,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Classes = { "taltanorKnopf" }
            };

            btnNew.Click += (a, b) =>
            {
                // Index -1 together with Ok tells the callers to return no element, meaning a new
                // one should be created.
                ergebnis = (DialogErgebnis.Ok, -1);
                fenster.Close();
            };








            Button btnExit = new Button
            {
                Content = Ausgabetexte.Cancel,
                Width = 98,
                Height = 30,
                IsCancel = true,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Classes = { "taltanorKnopf" }
            };

            btnExit.Click += (a, b) =>
            {
                fenster.Close();
            };




            Canvas c = new Canvas();

            void positioniere(Control k, double x, double y)
            {
                Canvas.SetLeft(k, x);
                Canvas.SetTop(k, y);
                c.Children.Add(k);
            }

         
           
                positioniere(new TextBlock() { Text = lblSelect }, 31, 57);


                positioniere(drp, 129, 53);

                positioniere(new TextBlock() { Text = V2Texte.DL_Oder }, 31, 93);

                positioniere(new TextBlock() { Text = lblNew }, 31, 129);

                positioniere(btnNew, 129, 117);

            
            

            positioniere(btnExit, 316, 290);


            fenster.Content = c;



            // Awaiting the modal dialog ensures ergebnis is read only after a handler has written
            // it and closed the window.
            if (besitzer != null)
                await fenster.ShowDialog(besitzer);



            return ergebnis;
        }


    }
}
