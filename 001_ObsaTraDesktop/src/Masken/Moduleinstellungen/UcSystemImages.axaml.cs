using Avalonia.Controls;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataCtl;
using ObsaTra.Model.Validater;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace ObsaTra.Desktop.Masken.Moduleinstellungen;

/// <summary>
/// Systembilder: Hintergrundbild, SCO-Bildschirm, Bildschirmschoner und Kopfzeile.
/// Global und modulweise umschaltbar.
/// </summary>
public partial class UcSystemImagesViewModel : MaskeViewModel
{
    private const double FADED_OPACITY = 0.3;
    private readonly SmartImageCtl? smartImageCtl;
    private bool syncingView;

    /// <summary>Die Warnung zur Dateigröße wurde vor dem Speichern abgelehnt.</summary>
    private bool groesseAbgelehnt;

    public List<BildSlot> Slots { get; } = new()
    {
        new BildSlot(ImageType.BACKGROUND_IMAGE),
        new BildSlot(ImageType.SELF_SERVICE_LOGIN),
        new BildSlot(ImageType.SCREENSAVER_LOGO),
        new BildSlot(ImageType.HEADER_LOGO)
    };

    /// <summary>
    /// The fixed indexes follow the order in which Slots is filled; reordering that list changes
    /// what these properties return.
    /// </summary>
    public BildSlot Background => Slots[0];
    public BildSlot SelfService => Slots[1];
    public BildSlot ScreenSaver => Slots[2];
    public BildSlot Header => Slots[3];

    public string TextGlobal => Ausgabetexte.SystemImagesGlobal;
    public string TextModule => Ausgabetexte.SystemImagesPerModule;

    [ObservableProperty] private bool _pnlViewVisible;
    [ObservableProperty] private bool _rdbGlobalView = true;
    [ObservableProperty] private bool _rdbModuleView;
    private bool moduleView;

    public UcSystemImagesViewModel()
    {
        smartImageCtl = GetDataLoader().GetSmartImageCtl();
    }

    public override void ResetData()
    {
        SetEditable(LoadData());
    }

    protected override SmartProduct? LoadData()
    {
        if (smartImageCtl is null)
        {
            PnlViewVisible = false;
            return null;
        }

        short nr = GetActModuleNr();
        foreach (BildSlot element in Slots)
        {
            element.SharedImage = smartImageCtl.GetSharedSystemImage(element.Type);
            element.ModuleImage = smartImageCtl.GetModuleSystemImage(element.Type, nr);
            element.ClearDrafts();
        }

        bool modulweise = smartImageCtl.SupportsModuleImages();
        PnlViewVisible = modulweise;
        //Die Ansicht des angeschauten Moduls waehlen - ohne eigene Bilder bleibt 'global'
        moduleView = modulweise && Slots.Any(x => x.ModuleImage is not null);
        ShowView();
        ShowImages();
        DataValid();
        return null;
    }

    /// <summary>
    /// Liefert das gezeigte Bild: das Modulbild, falls vorhanden, sonst das globale -
    /// <paramref name="faded" /> zeigt an, dass das Bild nicht zur aktuellen Ansicht gehört.
    /// </summary>
    private string? GetShownBase64(BildSlot slot, out bool faded)
    {
        if (slot.HasModuleImage())
        {
            // A module picture seen in the global view is faded, and a shared picture seen in the
            // module view is faded, since it is only the fallback.
            faded = !moduleView;
            return slot.GetModuleBase64();
        }
        faded = moduleView;
        return slot.GetSharedBase64();
    }

    /// <summary>
    /// Alle Vorschaubilder, Beschriftungen sowie <see cref="BildSlot.SetEnabled">Sperre</see> und
    /// Standard Option entsprechend der Ansicht aktualisieren.
    /// </summary>
    private void ShowImages()
    {
        bool moduleImages = Slots.Any(x => x.HasModuleImage());
        foreach (BildSlot element in Slots)
        {
            string? base64 = GetShownBase64(element, out bool faded);
            element.Vorschau = ArtikelBilder.AusBase64(base64);
            element.Deckkraft = faded ? FADED_OPACITY : 1;

            bool modulImage = element.HasModuleImage();
            element.SetText = moduleView ? Ausgabetexte.SystemImageSetForThisModule : Ausgabetexte.SystemImageSetForAllModules;
            // In the global view a slot whose module has its own picture is locked, because a new
            // shared picture would stay hidden behind the module picture.
            element.SetEnabled = moduleView || !modulImage;
            // The default option is shown only when at least one slot of the module has its own
            // picture, and it is enabled only on slots that have one.
            element.UseDefaultSichtbar = moduleView && moduleImages;
            element.UseDefaultEnabled = moduleView && modulImage;
        }
    }

    private void ShowView()
    {
        // The flag stops both change handlers from reacting to these assignments, which would
        // otherwise switch the view and redraw the previews midway.
        syncingView = true;
        RdbGlobalView = !moduleView;
        RdbModuleView = moduleView;
        syncingView = false;
    }

    partial void OnRdbGlobalViewChanged(bool value)
    {
        // Selecting global clears the module option, whose handler then sets moduleView and
        // redraws; deselecting global alone does nothing.
        if (!syncingView && value)
        {
            RdbModuleView = false;
        }
    }

    partial void OnRdbModuleViewChanged(bool value)
    {
        if (smartImageCtl is null || syncingView)
        {
            return;
        }
        moduleView = value;
        // Setting RdbGlobalView here must not re-enter its handler, which would clear
        // RdbModuleView again.
        syncingView = true;
        RdbGlobalView = !value;
        syncingView = false;
        ShowImages();
        DataValid();
    }

    //##### Prüfungen der Daten

    protected override bool DataValid()
    {
        TaltanorMessageContainer = new TaltanorMessageContainer("System Images");
        foreach (BildSlot element in Slots)
        {
            // Each slot is checked on the picture currently shown, so in the global view a slot
            // with a module picture is checked on that module picture.
            TaltanorMessageContainer.Add(CheckImageSize(element), true);
        }
        FormConnector?.ValidateTreeNode();

        // The return value is true when no slot has an error.
        return !TaltanorMessageContainer.HasError();
    }

    /// <summary>
    /// Prüft ein Bild gegen <see cref="SmartImageCtl.GetMaxImageSizeKb">das erlaubte Maximum</see> des Bildtyps,
    /// vgl. <see cref="SystemImageValidator" />.
    /// </summary>
    private TaltanorMessageContainer CheckImageSize(BildSlot slot)
    {
        TaltanorMessageContainer container = new TaltanorMessageContainer("System Images");
        string? base64 = GetShownBase64(slot, out _);
        if (base64 is not null && FormConnector is not null)
        {
            SmartImage smartImage = new()
            {
                Type = slot.Type,
                Image = base64
            };
            if (FormConnector.TaltanorValidator is SystemImageValidator imageValidator)
            {
                // Only the SystemImageValidator gets the per-type maximum; any other validator
                // runs with its own limits.
                imageValidator.Validate(smartImage, container, SmartImageCtl.GetMaxImageSizeKb(slot.Type));
            }
            else
            {
                FormConnector.TaltanorValidator?.Validate(smartImage, container);
            }
        }

        if (container.HasErrorOrWarning())
        {
            // An error outranks a warning for the slot icon; the tooltip lists at most 5 messages.
            slot.SetBild = container.HasError() ? "Error_On_16px" : "Warning_On_16px";
            slot.SetTooltip = container.GetMessageErrorWarning(false, 5);
        }
        else
        {
            slot.SetBild = "Folder_16px";
            slot.SetTooltip = null;
        }
        return container;
    }

    protected override void UpdateData()
    {
    }

    public override bool DataChanged()
    {
        if (smartImageCtl is null)
        {
            return false;
        }
        // Only drafts count as a change; switching between the global and module view alone
        // changes nothing.
        return Slots.Any(x => x.HasDraft());
    }

    //##### Speichern

    /// <summary>
    /// Prüft die Dateigrößen der Änderungen und fragt bei einer Warnung nach.
    /// Bei Ablehnung speichert <see cref="SaveData" /> nicht, die Änderungen bleiben erhalten.
    /// </summary>
    protected override async Task VorSpeichernAsync()
    {
        // Reset on every save attempt so a refusal from an earlier attempt cannot block this one.
        groesseAbgelehnt = false;
        if (smartImageCtl is null || !DataChanged())
        {
            return;
        }

        List<SmartImageCtl.SystemImageChange> changes = Slots.SelectMany(x => x.GetChanges()).ToList();
        string? message = smartImageCtl.GetImageFileSizeWarning(GetActModuleNr(), changes);
        if (message != null)
        {
            DialogErgebnis antwort = await Dialog.ZeigeAsync(message, Ausgabetexte.Info, DialogKnoepfe.OkAbbrechen);
            if (antwort != DialogErgebnis.Ok)
            {
                // SaveData reads this flag and returns false without saving; the drafts stay so
                // the user can edit again.
                groesseAbgelehnt = true;
            }
        }
    }

    public override bool SaveData()
    {
        if (smartImageCtl is null || !DataChanged())
        {
            return true;
        }
        if (groesseAbgelehnt)
        {
            // The flag is consumed here, so the next save attempt asks again.
            groesseAbgelehnt = false;
            return false;
        }

        List<SmartImageCtl.SystemImageChange> changes = Slots.SelectMany(x => x.GetChanges()).ToList();
        // The changes are collected again rather than reused from VorSpeichernAsync; drafts cannot
        // change between the two calls through this class.
        bool changed = smartImageCtl.SaveSystemImages(GetActModuleNr(), changes);
        //Die geladenen Bilder sind nach dem Speichern ueberholt
        ResetData();
        return changed;
    }

    //##### Bilder laden

    [RelayCommand]
    private async Task BildSetzenAsync(BildSlot? slot)
    {
        // A locked slot is refused here as well, not only through the button state, so the test
        // entry points follow the same rule.
        if (slot is null || !slot.SetEnabled || !Editierbar)
        {
            return;
        }
        string? newValue = await LoadImageAsync(slot.Type);
        if (newValue is null)
        {
            return;
        }
        // The target depends only on the current view: the module view writes a module draft, the
        // global view a shared draft.
        if (moduleView)
        {
            slot.ModuleDraft = newValue;
            // Setting a new module picture cancels an earlier default choice, so save uploads
            // instead of deleting.
            slot.RemoveModuleImage = false;
        }
        else
        {
            slot.SharedDraft = newValue;
        }
        ShowImages();
        DataValid();
        DataChangedPruefen();
    }

    /// <summary>
    /// Standard Option: Das Modulbild wird als Entwurf entfernt, das globale Bild greift erst beim Speichern -
    /// bei Abbrechen bleibt ein vorhandenes Modulbild bestehen.
    /// </summary>
    [RelayCommand]
    private void StandardVerwenden(BildSlot? slot)
    {
        if (slot is null)
        {
            return;
        }
        // Discarding the draft first means choosing the default after setting a new module picture
        // simply drops that picture.
        slot.ModuleDraft = null;
        // The removal is flagged only when a module image was loaded, so a slot without a stored
        // module image produces no delete change.
        slot.RemoveModuleImage = slot.ModuleImage is not null;
        ShowImages();
        DataValid();
        DataChangedPruefen();
    }

    /// <summary>
    /// Bild per Dialog laden und in DB-kompatibles Base64 umwandeln.
    /// Zu große Bilder werden abgelehnt, bei <see cref="SmartImageCtl.GetMaxImageSizeQuestion" />
    /// wird nachgefragt.
    /// </summary>
    private async Task<string?> LoadImageAsync(ImageType type)
    {
        //Die Vorschlagsgröße von GetMaxImageSizeQuestion bedingt vorher vollständig geladene Bilder
        string[]? dateien = await ArtikelBilder.DateiWaehlenAsync(false);
        if (dateien is null)
        {
            return null;
        }
        // int.MaxValue loads the file at full size, so the size checks and GetMaxImageSizeQuestion
        // see the complete picture.
        Bitmap? bitmap = ArtikelBilder.DateiLaden(dateien[0], int.MaxValue);
        if (bitmap is null)
        {
            return null;
        }
        string imageBase64 = ArtikelBilder.ZuBase64(bitmap);
        // The bitmap is disposed right after encoding, because only the Base64 string is kept.
        bitmap.Dispose();

        // The null-forgiving operator relies on the command path: with no SmartImageCtl, the view
        // stays hidden and editing is not offered.
        string? rejected = smartImageCtl!.GetImageSizeRejectedMessage(imageBase64, type);
        if (rejected is not null)
        {
            await Dialog.ZeigeAsync(rejected, Ausgabetexte.Info, DialogKnoepfe.Ok);
            return null;
        }
        string? maxQuestion = smartImageCtl.GetMaxImageSizeQuestion(imageBase64, type);
        // Only an explicit Yes keeps a picture above the suggested size; No or closing the dialog
        // discards it.
        if (maxQuestion is not null && await Dialog.ZeigeAsync(maxQuestion, Ausgabetexte.Question, DialogKnoepfe.JaNein) != DialogErgebnis.Ja)
        {
            return null;
        }
        return imageBase64;
    }

    //##### Tests

    /// <summary>Setzt das Bild des Slots im Index wie die Schaltfläche.</summary>
    public Task TestSetzen(int slot)
    {
        // slot is a Slots index from 0 to 3, matching the order Background, SelfService,
        // ScreenSaver, Header.
        return BildSetzenAsync(Slots[slot]);
    }

    /// <summary>Die Standard Schaltfläche der Vorschau im Index.</summary>
    public void TestStandard(int slot)
    {
        StandardVerwenden(Slots[slot]);
    }

    /// <summary>Momentaner Zustand aller Vorschauen zur Kontrolle in den Testsituationen.</summary>
    public string TestZustand()
    {
        return (moduleView ? "Modulweise" : "Global") + ": " + string.Join(" | ", Slots.Select(s => $"{s.Titel} {(s.Vorschau is null ? "leer" : s.Vorschau.PixelSize.Width + "x" + s.Vorschau.PixelSize.Height)}{(s.Deckkraft < 1 ? " blass" : "")} '{s.SetText}'{(s.SetEnabled ? "" : " gesperrt")}{(s.UseDefaultSichtbar ? (s.UseDefaultEnabled ? " +Standard" : " (Standard)") : "")} {s.SetBild}"));
    }
}

/// <summary>
/// Darstellung und Zustand eines Bildtyps der <see cref="UcSystemImagesViewModel" />.
/// </summary>
public partial class BildSlot : ObservableObject
{
    public ImageType Type { get; }

    /// <summary>Anzeigename des Bildtyps.</summary>
    public string Titel => SmartImage.GetTypeName(Type);

    /// <summary>Text der Standard Option</summary>
    public string TextUseDefault => Ausgabetexte.SystemImageUseDefault;

    public SmartImage? SharedImage { get; set; }
    public SmartImage? ModuleImage { get; set; }

    /// <summary>In der Maske geändertes Bild, kommt mit Speichern in die DB</summary>
    public string? SharedDraft { get; set; }
    /// <summary>In der Maske geändertes Modulbild, kommt mit Speichern in die DB</summary>
    public string? ModuleDraft { get; set; }
    /// <summary>Entwurf, das Modulbild zu entfernen - die Standard Option wurde gewählt</summary>
    public bool RemoveModuleImage { get; set; }

    [ObservableProperty] private Bitmap? _vorschau;
    [ObservableProperty] private string _setBild = "Folder_16px";
    /// <summary>0.3 für Bilder, die nicht zur aktuellen Ansicht gehören, sonst 1</summary>
    [ObservableProperty] private double _deckkraft = 1;
    /// <summary>Beschriftung des Knopfes im Reiter Systembilder: Alle Module / Dieses Modul</summary>
    [ObservableProperty] private string _setText;
    /// <summary>Knopf zuweisbar - bei globaler Zuweisung gesperrt, wenn bereits ein Modulbild vorhanden ist</summary>
    [ObservableProperty] private bool _setEnabled;
    [ObservableProperty] private bool _useDefaultSichtbar;
    [ObservableProperty] private bool _useDefaultEnabled;
    [ObservableProperty] private string _setTooltip;

    public BildSlot(ImageType type)
    {
        Type = type;
    }

    public bool HasDraft()
    {
        return SharedDraft != null || ModuleDraft != null || RemoveModuleImage;
    }

    public void ClearDrafts()
    {
        SharedDraft = null;
        ModuleDraft = null;
        RemoveModuleImage = false;
    }

    /// <summary>Gibt es zu diesem Bildtyp ein Modulbild?</summary>
    public bool HasModuleImage()
    {
        // A pending module draft counts even when removal is also flagged; otherwise a loaded
        // module image counts only while no removal is pending.
        return ModuleDraft != null || ModuleImage != null && !RemoveModuleImage;
    }

    /// <summary>Base64 des globalen Bildes nach der offenen Bearbeitung, evtl. null</summary>
    public string? GetSharedBase64()
    {
        return SharedDraft ?? SharedImage?.Image;
    }

    /// <summary>Base64 des Modulbildes nach der offenen Bearbeitung, bei entferntem Modulbild null</summary>
    public string? GetModuleBase64()
    {
        // The draft wins over a pending removal, so picking a new module picture after the default
        // option shows the new picture.
        return ModuleDraft ?? (RemoveModuleImage ? null : ModuleImage?.Image);
    }

    /// <summary>
    /// Änderungen für <see cref="SmartImageCtl.SaveSystemImages" /> -
    /// ein Modullöschen liegt nur vor, wenn auch ein Modulbild geladen wurde.
    /// </summary>
    internal IEnumerable<SmartImageCtl.SystemImageChange> GetChanges()
    {
        if (SharedDraft != null)
        {
            yield return new SmartImageCtl.SystemImageChange(Type, SmartImageCtl.SystemImageChangeKind.SET_SHARED, SharedDraft);
        }
        // Draft and removal exclude each other in the output: a module draft yields an upload and
        // no delete, even if RemoveModuleImage were still set.
        if (ModuleDraft != null)
        {
            yield return new SmartImageCtl.SystemImageChange(Type, SmartImageCtl.SystemImageChangeKind.SET_MODULE, ModuleDraft);
        }
        else if (RemoveModuleImage)
        {
            yield return new SmartImageCtl.SystemImageChange(Type, SmartImageCtl.SystemImageChangeKind.USE_DEFAULT, null);
        }
    }
}
