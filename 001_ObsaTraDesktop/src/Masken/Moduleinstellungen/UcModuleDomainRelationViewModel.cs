/*
 * Builds a table of CAN modules, each with a selectable domain, from the domain-name and
 * module-assignment controllers, and writes changed assignments back on save. FillDomainGrid fills
 * the choice list before the rows, because each DomaeneZeile looks up its shown choice through
 * Wahl in Domaenen. A row's setter stores the new domain id and calls ZellGeaendert, which raises
 * the change flag. SaveData assigns every row, requests a restart when an assignment or a
 * duplicate-owner resolution asks for one, and keeps a notice that NachSpeichernAsync shows once
 * after saving.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.DataManager;
using ObsaTra.Desktop.Menue;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;

namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

public partial class UcModuleDomainRelationViewModel : MaskeViewModel
{
    private readonly CanDomainNameCtl? canDomainNameCtl;
    private readonly CanDomainCtl? canDomainCtl;
    private bool dataChanged;
    private string? hinweis;
    public string HdrModul => Ausgabetexte.Modul;
    public string HdrDomaene => Ausgabetexte.CanDomain;
    public string BtnAddDomain => Ausgabetexte.Domain;
    public override string? PopupKopfText => FormConnector?.Text;

    public static UcModuleDomainRelationViewModel AlsPopup(MenueKnoten knoten)
        => new() { PopupKnoten = knoten };

    /// <summary>Auswahlfelder aller CAN Module.</summary>
    public ObservableCollection<DomaeneZeile> Zeilen { get; } = [];

    /// <summary>Alle Domänen, die in allen Modulen vorkommen.</summary>
    public ObservableCollection<DomaeneWahl> Domaenen { get; } = [];


    /// <summary>Hole die Steuerobjekte für Domänennamen und Modulzuordnungen.</summary>
    public UcModuleDomainRelationViewModel()
    {
        canDomainNameCtl = GetDataLoader().GetCanDomainNameCtl();
        canDomainCtl = GetDataLoader().GetCanDomainCtl();
    }

    protected override SmartProduct? LoadData()
    {
        // Without the assignment controller both lists keep their contents, but the change flag is
        // still cleared and null is returned.
        if (canDomainCtl != null)
            FillDomainGrid();
        dataChanged = false;
        return null;
    }

    private void FillDomainGrid()
    {
        Domaenen.Clear();
        // Namen der CAN-Domänen.
        HashSet<int> nameHash = [];
        foreach (var cdn in canDomainNameCtl!.GetReservoir().GetSmartProducts())
        {
            // int.MinValue means no domain, so entries with it are skipped, and the set keeps only
            // the first name per id; two entries for domain 3 give one choice.
            if (cdn.BusDomain != int.MinValue && nameHash.Add(cdn.BusDomain))
                Domaenen.Add(new DomaeneWahl(cdn.BusDomain, cdn.DisplayMember));   // Eigentlicher Name der Domäne.
        }
        // Appended last, so rows whose domain is int.MinValue still find a matching choice.
        Domaenen.Add(new DomaeneWahl(int.MinValue, Ausgabetexte.NotAssigned)); // Keine.

        // Die Module.
        Zeilen.Clear();
        foreach (var modul in DataLoaderFactory.Instance.GetModuls())
        {
            // Each row edits its own new CanDomain, seeded from the controller, so changes stay in
            // the mask until SaveData writes them.
            CanDomain zuordnung = new(modul.Number)
            {
                BusDomain = canDomainCtl!.GetDomain(modul.Number)
            };
            // Neue Zeile an die Tabelle anfügen.
            Zeilen.Add(new(zuordnung, this));
        }
    }

    /// <summary>ausgewählte Domäne</summary>
    public DomaeneWahl? Wahl(int id) => Domaenen.FirstOrDefault(d => d.Id == id);

    /// <summary>Vermerke eine geänderte Zelle und melde die Änderung.</summary>
    public void ZellGeaendert()
    {
        dataChanged = true;
        DataChangedPruefen();
    }

    protected override void UpdateData() { }

    public override bool DataChanged() => dataChanged;

    public override bool SaveData()
    {
        // On invalid data the edits are reset and nothing is written, so the caller gets false.
        if (!DataValid())
        {
            ResetData();
            return false;
        }

        if (canDomainCtl != null)
        {
            foreach (var zeile in Zeilen)
            {
                // A true result means the new assignment takes effect only after a restart.
                bool neustartFinale = canDomainCtl.AssignModuleToDomain(zeile.Domaene.ModuleId, zeile.Domaene.BusDomain);
                if (neustartFinale)
                    NeustartAnfordern();
            }
            // Runs once after all rows are assigned, so duplicate CAN node owners are resolved
            // against the final assignment.
            ReportResolvedCanNodes(GetDataLoader().GetDomainManager().ResolveDuplicateCanNodeOwners());
            dataChanged = false;
        }
        return true;
    }

    /// <summary>Prüfe, ob sich grundsätzliche Änderungen ergeben haben, die zur Neukonfiguration der Domänen
    /// oder einem Neuaufbau führen müssen.</summary>
    /// <param name="resolvedCanNodes">Zusammengestellte Liste von CAN-Knoten</param>
    private void ReportResolvedCanNodes(List<CanNode> resolvedCanNodes)
    {
        // With nothing resolved there is no restart and no new notice.
        if (resolvedCanNodes.Count == 0)
            return;

        NeustartAnfordern();

        string meldung = Ausgabetexte.CanNodeDoNotTouchFixed + Environment.NewLine;
        foreach (var cn in resolvedCanNodes)
        {
            int domainId = GetDataLoader().GetDomainManager().WhoHasTheTouch(cn.ModuleNr, cn.BusId);
            // Placeholders are filled by plain text replacement; module 5, bus 2 and domain 7
            // become {0}, {1} and {2}.
            meldung += Environment.NewLine + Ausgabetexte.CanNodeDoNotTouchSet
                .Replace("{0}", cn.ModuleNr.ToString())
                .Replace("{1}", cn.BusId.ToString())
                .Replace("{2}", domainId.ToString());
        }
        hinweis = meldung;
    }

    protected override async Task NachSpeichernAsync()
    {
        if (hinweis != null)
        {
            // The field is cleared before awaiting, so the same notice is never shown twice.
            var text = hinweis;
            hinweis = null;
            await FormUtils.ShowInfoAsync(text);
        }
    }

    [RelayCommand]
    private async Task DomaeneNeuAsync()
    {
        var vm = UcCanDomainNameViewModel.NeuPopup();
        // Only a confirmed popup refreshes the lists; the rows are then rebuilt from the
        // controller, which drops unsaved selections.
        if (await TaltanorPopupFenster.ZeigeAsync(vm, Ausgabetexte.CanDomain))
            FillDomainGrid();
    }

    // Hilfen, um die Maske ohne Oberfläche zu testen.
    public Task TestDomaeneNeu() => DomaeneNeuAsync();

    /// <summary>
    /// Yields text such as "5: Name | 6: ", with an empty name when a row's domain has no choice.
    /// </summary>
    public string TestZeilen() =>
        string.Join(" | ", Zeilen.Select(z => $"{z.Modul}: {z.Wahl?.Text}"));

    public void TestSetze(int zeile, int domaene) =>
        Zeilen[zeile].Wahl = Wahl(domaene);
}
