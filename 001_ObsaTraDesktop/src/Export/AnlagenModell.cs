/*
 * Builds a read-only snapshot of the open plant configuration for export. Sammeln takes the loader
 * from DataLoaderFactory, walks the domains, and for each domain collects its CAN participants
 * with their slot usage. It then collects each module's strand groups, keys, cross connections and
 * assemblies. Every entity becomes one Bauteil in the bauteile dictionary, keyed by Kennung or a
 * bus key, so repeated lookups return the same object and its Verwendet flag builds up across
 * passes. The order of passes matters, because later passes list only parts that earlier ones left
 * unused. Loader calls go through Sicher, so a failing table yields an empty list or a default
 * instead of an exception.
 */
using System.Diagnostics.CodeAnalysis;
using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Desktop.Export;

/// <summary>
/// Liest die Konfiguration aus einer geöffneten ObsaTra-Datei (DataManager) in das
/// Anlagen-Schema. Nur Lesen anhand der vorhandenen Geschäftsmodell-Methoden.
/// </summary>
public sealed class AnlagenModell
{
    /// <summary>
    /// Full path of the loaded file, or an empty string when the factory reports none; Bericht
    /// prints it on its first line.
    /// </summary>
    public string Datei { get; private set; } = "";
    /// <summary>
    /// Filled in BusDomain order by Lesen, followed by at most one extra entry numbered -1 for
    /// modules that no domain returned.
    /// </summary>
    public List<DomaenenDaten> Domaenen { get; } = new();

    /// <summary>Alle Bauteile aller Domänen (auch die, auf die keine Baugruppe verweist).</summary>
    public List<Bauteil> AlleBauteile => bauteile.Values.ToList();

    /// <summary>
    /// Registry of every Bauteil, keyed by its Id. Registrieren keeps the first object stored under
    /// an Id, so all later references to the same entity share one instance and one Verwendet flag.
    /// </summary>
    private readonly Dictionary<string, Bauteil> bauteile = new();

    /// <summary>Liest die geöffnete Anlage in ein neues Modell.</summary>
    public static AnlagenModell Sammeln()
    {
        // The implicit public constructor leaves the model empty and dl unset. Only this path runs
        // Lesen, which every reading method depends on.
        var m = new AnlagenModell();
        // Lesen sets dl before anything else; every other reader uses it.
        m.Lesen();
        return m;
    }

    /// <summary>
    /// Set once at the start of Lesen and used by every reading method after that, so none of them
    /// may run before Lesen.
    /// </summary>
    private ObsaTra.DataManager.DataLoader dl = null!;

    private void Lesen()
    {
        // All data comes from the factory's current loader and module list; this class loads no
        // file itself.
        var factory = DataLoaderFactory.Instance;
        dl = factory.GetDataLoader();
        Datei = factory.FullPath ?? "";

        var module = factory.GetModuls();
        // Sorting by BusDomain fixes the output order and decides which domain claims a module
        // that several domains return.
        var domaenen = dl.GetDomainManager().GetDomains(true).OrderBy(d => d.BusDomain).ToList();
        // Module numbers already given to a domain. HashSet.Add returns false for a repeat, which
        // drives the filters below.
        var vergeben = new HashSet<short>();

        foreach (var domaene in domaenen)
        {
            // Where(vergeben.Add) keeps a module only the first time it appears. For example, if
            // domains 0 and 2 both return module 3, only domain 0 lists it, because domain 0 is
            // read first.
            var enthalten = dl.GetCanDomainCtl().GetModules(domaene.BusDomain, module)
                              .Where(vergeben.Add).ToList();
            // A domain left with no unclaimed modules is not added at all.
            if (enthalten.Count == 0) continue;
            // Domain number 0 is shown under the AZ_OhneCanDomaene text rather than its stored
            // name.
            Domaenen.Add(DomaeneLesen(domaene.BusDomain,
                                      domaene.BusDomain == 0 ? V2Texte.AZ_OhneCanDomaene : domaene.Name,
                                      enthalten));
        }

        // Module, die keiner Domäne zugeordnet sind
        var ohne = module.Select(m => m.Number).Where(vergeben.Add).ToList();
        // Modules that no domain returned are collected under number -1 with the same
        // AZ_OhneCanDomaene label; nothing is added when that set is empty.
        if (ohne.Count > 0) Domaenen.Add(DomaeneLesen(-1, V2Texte.AZ_OhneCanDomaene, ohne));
    }

    /// <summary>
    /// Builds one domain. It first picks one CAN node per bus id, then counts the occupied slots on
    /// each bus, turns each node into a Teilnehmer with usage rows, and finally reads every module.
    /// The modules are read last because GruppenTitel looks up displays in domaene.Teilnehmer.
    /// </summary>
    private DomaenenDaten DomaeneLesen(int nr, string name, List<short> module)
    {
        // One entry per bus id, holding the chosen node and the module it was found in. Modules
        // are visited in ascending order, so a tie goes to the lowest module number.
        var teilnehmer = new Dictionary<int, (CanNode node, short modul)>();
        foreach (var m in module.OrderBy(x => x))
        {
            var nodes = Sicher(() => dl.GetCanNodeCtl().GetReservoir().GetSmartProducts(m));
            // A later node replaces an earlier one on the same bus id only when the stored node is
            // DoNotTouch and the new one is not. Example: module 1 has bus 5 with DoNotTouch and
            // module 2 has bus 5 without it, so module 2's node is kept.
            foreach (var node in nodes)
                if (!teilnehmer.TryGetValue(node.BusId, out var vorhanden) || vorhanden.node.DoNotTouch && !node.DoNotTouch)
                    teilnehmer[node.BusId] = (node, m);
        }

        // Belegung je Bus-Nummer
        var belegt = new Dictionary<int, Dictionary<string, HashSet<int>>>();
        // Records slot usage as bus id → category text → set of slot numbers. Because the
        // innermost level is a set, a slot reported twice counts only once.
        void Merken(int bus, string art, int nummer)
        {
            // Creates the inner dictionary and set on first use, so Bel can later treat a missing
            // entry as zero.
            if (!belegt.TryGetValue(bus, out var arten)) belegt[bus] = arten = new();
            if (!arten.TryGetValue(art, out var nummern)) arten[art] = nummern = new();
            nummern.Add(nummer);
        }
        foreach (var m in module)
        {
            foreach (var adresse in Sicher(() => dl.GetSmartCanAddressObjects(m)))
            {
                // Only addresses with their own CAN node count towards bus occupancy; all others
                // are skipped.
                if (!adresse.HasOwnCanNode || adresse.CanNode == null) continue;
                // The category comes from ArtText and must be the same string that Bel looks up
                // below, otherwise the count would not match its capacity row.
                Merken(adresse.BusId, ArtText(adresse), adresse.Number);
            }
            // Keys are counted against the bus of their CAN node, using SequenceNumber as the
            // slot.
            foreach (var taste in Sicher(() => dl.GetKeyCtl(null).GetReservoir().GetSmartProducts(m)))
            {
                if (taste.CanNode == null) continue;
                Merken(taste.CanNode.BusId, V2Texte.AZ_Tasten, taste.SequenceNumber);
            }
        }

        var domaene = new DomaenenDaten { Nr = nr, Name = name };

        // Participants come out in ascending bus-id order, which is the order Bericht prints them.
        foreach (var k in teilnehmer.OrderBy(k => k.Key))
        {
            var node = k.Value.node;
            var modul = k.Value.modul;
            // Passing null to Sicher yields no board. The type text then falls back to the node
            // type, and every capacity below falls back to 0.
            var bg = Sicher(() => dl.GetCircuitBoardCtl().GetCircuitBoard(node, false));
            var istDisplay = node.Type == CanNodeTypeEnum.DISPLAY_MODULE;
            // The Id has the form "Bus:<domain>:<bus>", for example "Bus:2:5", so the same bus
            // number in two domains gives two separate parts.
            var teil = Registrieren(new Bauteil {
                Id = "Bus:" + nr + ":" + k.Key, Art = istDisplay ? BauteilArt.Display : BauteilArt.CanTeilnehmer,
                Name = Text(node.Description, string.Format(V2Texte.AZ_TeilnehmerNr, k.Key)),
                Typ = bg != null ? bg.CircuitBoardEnum.ToString() : node.Type.ToString(),
                Modul = modul, Bus = k.Key });
            // Participants always count as used, so they never show up in the unused total of
            // Bericht.
            teil.Verwendet = true;

            // Besitzer is the owning module number padded to two digits, for example module 3
            // gives "M03". Platine appends " · " and the product code when a code is present.
            var t = new Teilnehmer { Teil = teil,
                Platine = (bg != null ? bg.CircuitBoardEnum.ToString() : node.Type.ToString())
                          + (node.ProductCode != null ? " · " + node.ProductCode : ""),
                Besitzer = "M" + modul.ToString("D2"),
                Terminiert = Sicher(() => dl.GetCircuitBoardCtl().IsTerminated(node)),
                Inaktiv = node.NodeInactive,
                IstDisplay = istDisplay };

            // arten stays null when nothing was recorded on this bus; Bel then reports 0 used for
            // every category.
            belegt.TryGetValue(k.Key, out var arten);
            // Adds a usage row only when the category is occupied or the board offers capacity for
            // it. Example: 3 valve slots used out of 8 gives a row "3/8", while 0 used and 0
            // capacity gives no row.
            void Bel(string art, int max)
            {
                var belegtAnzahl = arten != null && arten.TryGetValue(art, out var n) ? n.Count : 0;
                if (belegtAnzahl > 0 || max > 0)
                    t.Belegungen.Add(new Belegung { Art = art, Belegt = belegtAnzahl, Max = max });
            }
            Bel(Ausgabetexte.Valves, bg?.ValvesQuantity ?? 0);
            Bel(V2Texte.AZ_BelZaehler, bg?.FlowCounterQuantity ?? 0);
            Bel(V2Texte.AZ_BelLeermelder, bg?.EmptyIndicatorsQuantity ?? 0);
            Bel(V2Texte.AZ_Tasten, bg?.KeyQuantity ?? 0);
            Bel(Ausgabetexte.Scales, bg?.ScalesQuantity ?? 0);
            Bel(V2Texte.AZ_BelTuersensoren, bg?.ScaleDoorSensorsQuantity ?? 0);
            Bel(V2Texte.AZ_BelSensoren, bg?.SensorsQuantity ?? 0);
            Bel(V2Texte.AZ_BelMeldeeingaenge, bg?.ReportInputsQuantity ?? 0);
            // Displays have no board capacity here, so their row appears only when display
            // addresses were actually counted.
            Bel(V2Texte.AZ_BelDisplays, 0);

            domaene.Teilnehmer.Add(t);
        }

        // Modules are read only after all participants exist, because group titles look up
        // displays on the same bus number.
        foreach (var m in module.OrderBy(x => x)) domaene.Module.Add(ModulLesen(m, domaene));
        return domaene;
    }

    /// <summary>
    /// Maps an address object to its usage category. Any type not listed is counted as a sensor.
    /// The strings must equal those passed to Bel.
    /// </summary>
    private static string ArtText(SmartCanAddress obj) => obj switch
    {
        Valve       => Ausgabetexte.Valves,
        FlowCounter => V2Texte.AZ_BelZaehler,
        EmptyIndicator => V2Texte.AZ_BelLeermelder,
        Scale       => Ausgabetexte.Scales,
        ScaleDoorSensor => V2Texte.AZ_BelTuersensoren,
        CanFailureInputs => V2Texte.AZ_BelMeldeeingaenge,
        CanDisplay  => V2Texte.AZ_BelDisplays,
        _           => V2Texte.AZ_BelSensoren,
    };

    // ------------------------------------------------------------------------------------
    // Geschäftsmodell – Strang- und Baugruppenbezug
    // ------------------------------------------------------------------------------------

    private ModulDaten ModulLesen(short m, DomaenenDaten domaene)
    {
        // A module that cannot be read yields null; its name then falls back to the module label
        // plus its number, and termination is reported as false.
        var modul = Sicher(() => dl.GetModuleCtl().GetModule(m));
        var md = new ModulDaten { Nr = m, Name = Text(modul?.Name, Ausgabetexte.Modul + " " + m),
                                  Terminiert = modul?.CanTermination ?? false };

        // Zapfpools zuerst, Kontrollzähler zuletzt
        var layouts = Sicher(() => dl.GetTapLayoutCtl().GetReservoir().GetSmartProducts(m))
            .OrderBy(t => t.Type == TapLayoutTypeEnum.TAP_POOL ? 0
                        : t.Type == TapLayoutTypeEnum.KONTROLL ? 2 : 1)
            .ThenBy(t => t.MixValveGroupId).ThenBy(t => t.Id).ToList();

        // Group key → group. strangVonLayout later lets recipes and cleaning programs find a
        // strand by its layout Id.
        var gruppen = new Dictionary<string, StrangGruppe>();
        var strangVonLayout = new Dictionary<int, Strang>();
        var nummer = 0;

        foreach (var tl in layouts)
        {
            // Key examples: a tap pool with Id 7 gives "P7"; a mix layout in valve group 2 gives
            // "G2"; every KONTROLL layout shares "K". A TAP_POOL layout without a TapPool falls
            // through to "G" plus its group id.
            var schlüssel = tl.Type == TapLayoutTypeEnum.TAP_POOL && tl.TapPool != null
                            ? "P" + tl.TapPool.Id
                            : tl.Type != TapLayoutTypeEnum.KONTROLL ? "G" + tl.MixValveGroupId : "K";

            if (!gruppen.TryGetValue(schlüssel, out var gruppe))
            {
                // Each group is created and added to md.Gruppen only once, when its key is first
                // seen, so the group order follows the layout order.
                gruppen[schlüssel] = gruppe = GruppeAnlegen(tl, domaene);
                md.Gruppen.Add(gruppe);
            }

            // The counter runs across all groups of the module, so the third layout read becomes
            // "L3" whatever its group.
            nummer++;
            // Zusatz example: LineLengthMm 2500 and LineDiameterMm10 95 give "2.5 m Ø 9.5 mm"
            // under en-US, with commas under de-DE. When both values are 0, Zusatz is null.
            var strang = new Strang {
                Titel = "L" + nummer + " " + Text(tl.GetDisplayName(), ""),
                Typ = LeitungsTyp(tl.Type),
                Zusatz = (tl.LineLengthMm > 0 || tl.LineDiameterMm10 > 0
                          ? (tl.LineLengthMm > 0 ? ((double)tl.LineLengthMm / 1000).ToString("0.##", Kultur) + " m" : "")
                            + (tl.LineDiameterMm10 > 0 ? " Ø " + ((double)tl.LineDiameterMm10 / 10).ToString("0.#", Kultur) + " mm" : "")
                          : null),
                Leermelder = Echt(tl.EmptyIndicator) ? Holen(tl.EmptyIndicator!) : null,
                Zaehler    = Echt(tl.FlowCounter) ? Holen(tl.FlowCounter!) : null,
                Ventil     = Echt(tl.Valve) ? Holen(tl.Valve!) : null,
            };
            // Marks the strand's parts as used. ImStrang keeps the first strand a part was seen
            // in, so a part shared by two layouts points to the earlier one.
            foreach (var b in new[] { strang.Leermelder, strang.Zaehler, strang.Ventil })
                if (b != null) { b.Verwendet = true; b.ImStrang ??= strang; }
            gruppe.Straenge.Add(strang);
            strangVonLayout[tl.Id] = strang;

            // Zapfpool-Tasten bedienen die ganze Leitung
            if (tl.Type == TapLayoutTypeEnum.TAP_POOL && tl.TapPool != null && gruppe.Tasten.Count == 0)
                foreach (var s in Sicher(() => dl.GetKeyCtl(null).GetKeys(tl.TapPool, dl.GetDedicatedArticleCtl().GetReservoir())))
                    TastenBezugHolen(gruppe, s);
        }

        // Zapfpool-Tasten gelten für jeden Strang der Zapfstelle
        foreach (var g in md.Gruppen.Where(g => g.Ziel != null))
            foreach (var taste in g.Tasten)
                foreach (var strang in g.Straenge)
                    taste.Straenge.Add((strang, Ausgabetexte.TapPool));

        // Rezepte: je Taste die Stränge in Schritt-Reihenfolge
        foreach (var ms in Sicher(() => dl.GetMixSequenceCtl().GetReservoir().GetSmartProducts(m)).OrderBy(x => x.SequenceNumber))
        {
            // Steps without a key or layout, or whose layout belongs to another module, are
            // skipped.
            if (ms.Key == null || ms.TapLayout == null || !strangVonLayout.TryGetValue(ms.TapLayout.Id, out var strang)) continue;
            // Each strand was added to exactly one group, so First finds that group and cannot
            // miss.
            var gruppe = md.Gruppen.First(g => g.Straenge.Contains(strang));
            // Adds the key to the strand's group if it is not there yet, then appends the strand
            // with the recipe text as its role.
            TastenBezugHolen(gruppe, ms.Key).Straenge.Add((strang, RezeptText(ms)));
        }

        // Querverbindungen
        foreach (var v in Sicher(() => dl.GetValveCtl().GetReservoir().GetSmartProducts(m)))
        {
            // Skips valves with no real partner and valves that name themselves as partner,
            // whether by reference or by Id.
            if (!Echt(v.MixPartner) || ReferenceEquals(v.MixPartner, v) || v.MixPartner!.Id == v.Id) continue;
            md.Querverbindungen.Add(new Verbindung {
                Von = Holen(v), Nach = Holen(v.MixPartner!), Art = VerbindungsArt.Postmix,
                Text = string.Format(V2Texte.AZ_Postmix, v.MixRatio.ToString("0.##", Kultur)) });
        }
        // Auxiliary-valve links need both a real controlling valve and a real auxiliary valve.
        foreach (var x in Sicher(() => dl.GetAuxValveCtl().GetReservoir().GetSmartProducts(m)))
        {
            if (!Echt(x.ControllingValve) || !Echt(x.AuxiliaryValve)) continue;
            md.Querverbindungen.Add(new Verbindung {
                Von = Holen(x.ControllingValve!), Nach = Holen(x.AuxiliaryValve!),
                Art = VerbindungsArt.Hilfsventil, Text = V2Texte.AZ_Hilfsventil });
        }
        foreach (var e in Sicher(() => dl.GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(m, true)))
        {
            if (!Echt(e.SignalingValve)) continue;
            md.Querverbindungen.Add(new Verbindung {
                Von = Holen(e), Nach = Holen(e.SignalingValve!),
                Art = VerbindungsArt.Signal, Text = V2Texte.AZ_LeerSignal });
        }
        foreach (var f in Sicher(() => dl.GetCanFailureInputCtl().GetReservoir().GetSmartProducts(m)))
        {
            if (!Echt(f.SignalingValve)) continue;
            md.Querverbindungen.Add(new Verbindung {
                Von = Holen(f), Nach = Holen(f.SignalingValve!),
                Art = VerbindungsArt.Signal, Text = V2Texte.AZ_MeldeSignal });
        }
        // Both ends of every cross connection count as used, so the later catch-all lists leave
        // them out.
        foreach (var v in md.Querverbindungen) { v.Von.Verwendet = true; v.Nach.Verwendet = true; }

        // Baugruppen
        BaugruppenLesen(m, md, strangVonLayout);

        // Was bisher keiner Baugruppe und keinem Strang zugeordnet wurde
        var imStrang = new HashSet<string>(md.Gruppen.SelectMany(g => g.Tasten).Select(t => t.Taste.Id));
        // Leftover keys are grouped by location text. Bus id 0 gives AZ_AmModul, another bus gives
        // AZ_AnCanName with its id and description, and a key without a node gets its TastenOrt
        // text. Groups are then sorted by that text.
        foreach (var group in Sicher(() => dl.GetKeyCtl(null).GetReservoir().GetSmartProducts(m))
            .Where(k => !imStrang.Contains(Kennung(k)) && !Holen(k).Verwendet)
            .GroupBy(k => k.CanNode != null ? (k.CanNode.BusId == 0 ? V2Texte.AZ_AmModul : string.Format(V2Texte.AZ_AnCanName, k.CanNode.BusId, k.CanNode.Description)) : TastenOrt(k))
            .OrderBy(g => g.Key))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Tasten, Untertitel = group.Key };
            // Within each location the keys follow SequenceNumber order, and each one is marked
            // used as it is added.
            foreach (var key in group.OrderBy(k => k.SequenceNumber))
            {
                var b = Holen(key); b.Verwendet = true;
                bg.Glieder.Add((TastenTyp(key.Type), b, null));
            }
            md.Baugruppen.Add(bg);
        }
        // Must run after BaugruppenLesen, because only the addresses that are still unused at this
        // point end up in NichtZugeordnet.
        foreach (var adresse in Sicher(() => dl.GetSmartCanAddressObjects(m)))
        {
            var b = Holen(adresse);
            if (!b.Verwendet) { b.Verwendet = true; md.NichtZugeordnet.Add(b); }
        }

        return md;
    }

    /// <summary>
    /// Finds a key's entry in the group by its Kennung, or creates one, marks the key used and
    /// appends it. Repeated calls for the same key therefore return the same entry.
    /// </summary>
    private TastenBezug TastenBezugHolen(StrangGruppe gruppe, Key key)
    {
        var id = Kennung(key);
        var bezug = gruppe.Tasten.FirstOrDefault(t => t.Taste.Id == id);
        if (bezug == null)
        {
            var taste = Holen(key);
            taste.Verwendet = true;
            bezug = new TastenBezug { Taste = taste };
            gruppe.Tasten.Add(bezug);
        }
        return bezug;
    }

    /// <summary>
    /// Chooses a group title by layout type. A tap pool becomes the Ziel part with its article, or
    /// the TapPool label when it has none; KONTROLL gets a fixed title; any other type is titled by
    /// valve group.
    /// </summary>
    private StrangGruppe GruppeAnlegen(TapLayout tl, DomaenenDaten domaene)
    {
        if (tl.Type == TapLayoutTypeEnum.TAP_POOL && tl.TapPool != null)
        {
            // The Zapfstelle part is registered with its own type and name. If the pool was
            // already registered under the same Kennung, the earlier part is reused unchanged.
            var ziel = Holen(tl.TapPool, BauteilArt.Zapfstelle,
                             Text(tl.TapPool.Name, string.Format(V2Texte.AZ_ZapfstelleName, tl.TapPool.Id)),
                             tl.TapPool.DrinkArticle != null ? string.Format(V2Texte.AZ_ArtikelName, tl.TapPool.DrinkArticle.Name) : Ausgabetexte.TapPool);
            ziel.Verwendet = true;
            return new StrangGruppe { Titel = string.Format(V2Texte.AZ_ZapfstelleName, ziel.Name),
                                      Untertitel = LockText(tl.TapPool.LockDisplayLock), Ziel = ziel };
        }
        if (tl.Type == TapLayoutTypeEnum.KONTROLL)
            return new StrangGruppe { Titel = V2Texte.AZ_Kontrollzaehler, Untertitel = V2Texte.AZ_NurMengenzaehlung };
        return new StrangGruppe { Titel = GruppenTitel(tl.MixValveGroupId, domaene), Untertitel = V2Texte.AZ_Mischgetraenke };
    }

    /// <summary>
    /// Builds the module's assemblies in a fixed order. P adds a member only for a real entity, and
    /// Fertig marks the head and every member used before storing the assembly. The sensor, input
    /// and special-valve lists near the end keep only parts that are still unused, so they must
    /// come after everything else.
    /// </summary>
    private void BaugruppenLesen(short m, ModulDaten md, Dictionary<int, Strang> strangVonLayout)
    {
        void P(Baugruppe bg, string rolle, SmartProduct? p)
        {
            if (!Echt(p)) return;
            bg.Glieder.Add((rolle, Holen(p!), null));
        }
        void Fertig(Baugruppe bg)
        {
            if (bg.Kopf != null) bg.Kopf.Verwendet = true;
            foreach (var g in bg.Glieder) if (g.Teil != null) g.Teil.Verwendet = true;
            md.Baugruppen.Add(bg);
        }

        foreach (var pc in Sicher(() => dl.GetPressureControllerCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Druckregler,
                Untertitel = Text(pc.Description, "") + " · " + pc.Type,
                Kopf = Holen(pc, BauteilArt.Druckregler, Text(pc.Description, V2Texte.AZ_Druckregler), pc.Type.ToString()) };
            P(bg, V2Texte.AZ_Drucksensor, pc.PressureSensor);
            P(bg, V2Texte.AZ_Temperatursensor, pc.TemperatureSensor);
            P(bg, V2Texte.AZ_LeermelderFass, pc.EmptyIndicatorKeg);
            P(bg, V2Texte.AZ_LeermelderZapfstelle, pc.EmptyIndicatorTap);
            // The PressureValve getter is wrapped because it may throw; a failure yields null,
            // which P skips.
            P(bg, V2Texte.AZ_Druckventil, Sicher(() => pc.PressureValve));
            Fertig(bg);
        }
        foreach (var v in Sicher(() => dl.GetTapStartVentingCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Entlueftung, Untertitel = v.Description,
                Kopf = Holen(v, BauteilArt.Entlueftung, Text(v.Description, V2Texte.AZ_Entlueftung), V2Texte.AZ_ZapfstartEntlueftung) };
            P(bg, Ausgabetexte.EmptyIndicator, v.EmptyIndicator);
            P(bg, Ausgabetexte.VentingValve, v.VentingValve);
            P(bg, V2Texte.AZ_Wasserspuelung, v.WaterFlushingValve);
            Fertig(bg);
        }
        foreach (var t in Sicher(() => dl.GetTiltingStationCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Kippstation, Untertitel = t.Description,
                Kopf = Holen(t, BauteilArt.Kippstation, Text(t.Description, V2Texte.AZ_Kippstation), V2Texte.AZ_Kippstation) };
            P(bg, Ausgabetexte.Valve, t.Valve);
            P(bg, V2Texte.AZ_Absenkventil, t.DescentValve);
            Fertig(bg);
        }
        foreach (var s in Sicher(() => dl.GetSideUpStationCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_SideUpStation, Untertitel = s.Description,
                Kopf = Holen(s, BauteilArt.SideUp, Text(s.Description, "SideUp"), V2Texte.AZ_SideUpStation) };
            // The SideUp member has no part, only an info text listing the valve and
            // empty-indicator indexes. The LED node is appended only when its id is above 0.
            bg.Glieder.Add((V2Texte.AZ_Belegung, null,
                "V1 " + s.ValveIndexV1 + " · V2 " + s.ValveIndexV2 + " · V3 " + s.ValveIndexV3 + " · V4 " + s.ValveIndexV4
                + " · S1 " + s.EmptyIndexS1 + " · S2 " + s.EmptyIndexS2 + " · S3 " + s.EmptyIndexS3 + " · S4 " + s.EmptyIndexS4
                + (s.LedNodeId > 0 ? " · LED CAN " + s.LedNodeId : "")));
            Fertig(bg);
        }

        // Waagen mit ihrer Tür bzw. ihrem Behälter-Pool
        var waagen = Sicher(() => dl.GetScaleCtl().GetReservoir().GetSmartProducts(m));
        foreach (var door in Sicher(() => dl.GetScaleDoorCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_WaagenTuer, Untertitel = LockText(door.LockDisplayLock),
                Kopf = Holen(door, BauteilArt.WaagenTuer, Text(door.Description, string.Format(V2Texte.AZ_TuerNr, door.Id)), door.Mode.ToString()) };
            P(bg, V2Texte.AZ_Schlossventil, door.Valve);
            P(bg, V2Texte.AZ_Tuersensor, door.ScaleDoorSensor);
            foreach (var w in waagen.Where(w => w.ScaleDoor != null && w.ScaleDoor.Id == door.Id))
                P(bg, Ausgabetexte.Scale, w);
            Fertig(bg);
        }
        foreach (var pool in Sicher(() => dl.GetContainerScalePoolCtl(null).GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Offenausschank, Untertitel = pool.DrinkArticle?.Name,
                Kopf = Holen(pool, BauteilArt.Behaelter, Text(pool.DrinkArticle?.Name, string.Format(V2Texte.AZ_BehaelterNr, pool.Id)), V2Texte.AZ_WaagenPool) };
            foreach (var w in waagen.Where(w => w.ContainerScalePool != null && w.ContainerScalePool.Id == pool.Id))
                P(bg, Ausgabetexte.Scale, w);
            Fertig(bg);
        }

        // Cleaning-program rows are read here but grouped only after the cleaner assemblies below.
        var programme = Sicher(() => dl.GetAutoCleaningProgramTaplinesCtl().GetReservoir().GetSmartProducts(m));
        foreach (var configs in Sicher(() => dl.GetAutoCleanerConfigCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Reinigungsautomat, Untertitel = configs.LyeType.ToString(),
                Kopf = Holen(configs) };
            P(bg, V2Texte.AZ_Zaehler, configs.FlowCounter);
            Fertig(bg);
        }
        foreach (var c in Sicher(() => dl.GetMaxCleanerCtl().GetReservoir().GetSmartProducts(m)))
            Fertig(new Baugruppe { Titel = "MaxCleaner", Kopf = Holen(c) });

        // Rows without a layout are dropped. Rows are grouped by program name, and a missing
        // program or name falls back to the AZ_Reinigungsprogramm text.
        foreach (var gruppe in programme.Where(r => r.TapLayout != null)
                     .GroupBy(r => r.AutoCleaningProgram?.Name ?? V2Texte.AZ_Reinigungsprogramm))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Reinigungsprogramm, Untertitel = gruppe.Key };
            // Each row shows its strand title such as "L3 …" when the layout belongs to this
            // module, and the layout's display name otherwise.
            foreach (var r in gruppe)
                bg.Glieder.Add((V2Texte.AZ_Leitung, null,
                    strangVonLayout.TryGetValue(r.TapLayout!.Id, out var s) ? s.Titel : r.TapLayout.GetDisplayName()));
            Fertig(bg);
        }

        foreach (var weiche in Sicher(() => dl.GetKegSwitcherCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Fassumschalter, Kopf = Holen(weiche) };
            bg.Glieder.Add((V2Texte.AZ_Zuleitungen, null, weiche.FeedLines.ToString()));
            Fertig(bg);
        }
        foreach (var c in Sicher(() => dl.GetBaseLoadSwitcherCtl().GetReservoir().GetSmartProducts(m)))
            Fertig(new Baugruppe { Titel = V2Texte.AZ_Grundlastumschalter, Kopf = Holen(c) });

        foreach (var dev in Sicher(() => dl.GetDeviceCtl().GetReservoir().GetSmartProducts(m)))
        {
            var bg = new Baugruppe { Titel = Ausgabetexte.Device,
                Untertitel = dev.Protocol + " · " + LockText(dev.LockDisplayLock),
                Kopf = Holen(dev, BauteilArt.Geraet, Text(Sicher(() => dev.DisplayMember), Ausgabetexte.Device + " " + dev.Id), dev.Protocol.ToString()) };
            foreach (var key in Sicher(() => dl.GetKeyCtl(null).GetKeys(dev)))
                P(bg, TastenTyp(key.Type), key);
            Fertig(bg);
        }

        var schloesser = Sicher(() => dl.GetLockCtl().GetReservoir().GetSmartProducts(m));
        // The lock assembly is added only when the module has at least one lock.
        if (schloesser.Count > 0)
        {
            var bg = new Baugruppe { Titel = V2Texte.AZ_Schloesser };
            foreach (var l in schloesser) P(bg, l.Type.ToString(), l);
            Fertig(bg);
        }

        var io = new Baugruppe { Titel = V2Texte.AZ_SensorenMeldeeingaenge };
        // Only sensors and signal inputs that no earlier pass marked used are listed, and the
        // group is stored only when it is not empty.
        foreach (var s in Sicher(() => dl.GetCanSensorCtl().GetReservoir().GetSmartProducts(m)).Where(s => !Holen(s).Verwendet))
            P(io, Ausgabetexte.Sensor + " " + s.SensorTypeEnum, s);
        foreach (var f in Sicher(() => dl.GetCanFailureInputCtl().GetReservoir().GetSmartProducts(m)).Where(f => !Holen(f).Verwendet))
            P(io, V2Texte.AZ_Meldeeingang + " " + f.Severity, f);
        if (io.Glieder.Count > 0) Fertig(io);

        // Sonderventile ohne Getränkeleitung
        var sonder = new Baugruppe { Titel = V2Texte.AZ_Sonderventile, Untertitel = V2Texte.AZ_OhneGetraenkeleitung };
        // If HasNoTapLayout throws, the fallback false keeps that valve out of the special-valve
        // list.
        foreach (var v in Sicher(() => dl.GetValveCtl().GetReservoir().GetSmartProducts(m))
                     .Where(v => !Holen(v).Verwendet && Sicher(() => MuxValve.HasNoTapLayout(v), false)))
            P(sonder, VentilTyp(v.Type), v);
        if (sonder.Glieder.Count > 0) Fertig(sonder);
    }

    // ------------------------------------------------------------------------------------
    // Hilfsmethoden – nur Anzeigetext, keine Produktlogik
    // ------------------------------------------------------------------------------------

    // Zahlenformat passend zur Sprache der Bedienoberfläche
    internal static System.Globalization.CultureInfo Kultur =>
        System.Globalization.CultureInfo.GetCultureInfo(
            System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? "en-US" : "de-DE");

    /// <summary>
    /// A product counts as real only when it is not null, its Key1 is not empty, and its KeyInt32
    /// is above 0. If reading KeyInt32 throws, it yields 0 and the check fails.
    /// </summary>
    private static bool Echt([NotNullWhen(true)] SmartProduct? p) => p is { DBKey.Key1.IsEmpty: false } && Sicher(() => p.DBKey.Key1.KeyInt32) > 0;

    /// <summary>
    /// Registry key made of type name, module number and primary key, for example "Valve:3:17"; the
    /// same entity always maps to the same Bauteil.
    /// </summary>
    private static string Kennung(SmartProduct p) => p.GetType().Name + ":" + p.ModuleNr + ":" + p.DBKey.Key1.KeyInt32;

    /// <summary>Alle Entitäten einer Tabelle abfragen, nicht ladbare Module überspringen.</summary>
    private static List<T> Sicher<T>(Func<List<T>> holen)
    {
        // A null result or any exception both become an empty list, so callers can loop without
        // checks.
        try { return holen() ?? new List<T>(); } catch (Exception) { return new List<T>(); }
    }

    private static T? Sicher<T>(Func<T?> holen, T? ersatz = default)
    {
        // Returns the given fallback, or default when none is given, if the getter throws.
        try { return holen(); } catch (Exception) { return ersatz; }
    }

    private Bauteil Registrieren(Bauteil b)
    {
        // First registration wins; a later object with the same Id is discarded, so its name and
        // type are never used.
        return bauteile.TryGetValue(b.Id, out var vorhanden) ? vorhanden : (bauteile[b.Id] = b);
    }

    /// <summary>
    /// Registers a part with an explicit kind, name and type. These values apply only if the entity
    /// is not yet in the registry.
    /// </summary>
    private Bauteil Holen(SmartProduct p, BauteilArt art, string name, string typ)
    {
        return Registrieren(new Bauteil { Id = Kennung(p), Art = art, Name = name, Typ = typ, Modul = p.ModuleNr });
    }

    internal Bauteil Holen(SmartProduct p)
    {
        var id = Kennung(p);
        // An existing entry is returned unchanged, so a part first registered through the explicit
        // overload keeps its name and type.
        if (bauteile.TryGetValue(id, out var vorhanden)) return vorhanden;

        // Art, Typbeschriftung und Anzeigename je Entitätsart
        var (art, name, typ) = p switch
        {
            Valve v            => (BauteilArt.Ventil, Text(v.Name, Ausgabetexte.Valve + " " + v.Number), VentilTyp(v.Type)),
            FlowCounter fc     => (BauteilArt.Zaehler, Text(fc.Name, V2Texte.AZ_Zaehler + " " + fc.Number), Ausgabetexte.FlowCounter),
            EmptyIndicator e   => (BauteilArt.Leermelder, Text(e.Name, Ausgabetexte.EmptyIndicator + " " + e.Number), Ausgabetexte.EmptyIndicator + " " + e.Type),
            Scale s            => (BauteilArt.Waage, Text(s.Name, Ausgabetexte.Scale + " " + s.Number), Ausgabetexte.Scale + " " + s.Mode),
            ScaleDoorSensor d  => (BauteilArt.TuerSensor, Text(d.Name, V2Texte.AZ_Tuersensor + " " + d.Number), V2Texte.AZ_Tuersensor),
            CanSensor se       => (BauteilArt.Sensor, Text(se.Text, Ausgabetexte.Sensor + " " + se.Number), Ausgabetexte.Sensor + " " + se.SensorTypeEnum),
            CanFailureInputs f => (BauteilArt.Stoereingang, Text(f.Text, V2Texte.AZ_Meldeeingang + " " + f.Number), V2Texte.AZ_Meldeeingang + " " + f.Severity),
            CanDisplay c       => (BauteilArt.Display, Text(c.Description, V2Texte.AZ_Display + " " + c.Number), V2Texte.AZ_Display),
            KegSwitcher        => (BauteilArt.Fassumschalter, V2Texte.AZ_Fassumschalter, V2Texte.AZ_Fassumschalter),
            MaxCleaner         => (BauteilArt.MaxCleaner, "MaxCleaner", V2Texte.AZ_Reinigung),
            AutoCleanerConfig  => (BauteilArt.AutoCleaner, V2Texte.AZ_Reinigungsautomat, V2Texte.AZ_Reinigung),
            BaseLoadSwitcher   => (BauteilArt.Grundlast, V2Texte.AZ_Grundlastumschalter, V2Texte.AZ_Kompressor),
            Key k              => (BauteilArt.Taste, TastenName(k), TastenTyp(k.Type)),
            Lock l             => (BauteilArt.Schloss, Ausgabetexte.Lock + " " + l.DBKey.Key1.KeyInt32, l.Type.ToString()),
            _                  => (BauteilArt.Sensor, p.GetType().Name, p.GetType().Name),
        };

        // Busadresse und Steckplatz der Teilnehmeradresse
        int bus = -1, steckplatz = -1;
        string? freigabe = null;
        // Only addresses that report a bus address get a bus and slot; otherwise both stay -1.
        // Freigabe shows the source module padded to two digits for subscribers, a fixed text for
        // publishers, and null for all others.
        if (p is SmartCanAddress adresse)
        {
            if (adresse.HasBusAddress) { bus = adresse.BusId; steckplatz = adresse.Number; }
            freigabe = adresse.IsSubscriber ? string.Format(V2Texte.AZ_AbonniertVon, adresse.SourceModuleNr.ToString("D2"))
                     : adresse.IsPublisher  ? V2Texte.AZ_Bereitgestellt : null;
        }
        else if (p is Key key)
        {
            // Keys take their bus from the CAN node, or -1 without one, and use SequenceNumber as
            // the slot.
            bus = key.CanNode?.BusId ?? -1;
            steckplatz = key.SequenceNumber;
        }

        return Registrieren(new Bauteil { Id = id, Art = art, Name = name, Typ = typ,
                                          Modul = p.ModuleNr, Bus = bus, Steckplatz = steckplatz, Freigabe = freigabe });
    }

    /// <summary>Anzeigename der Taste: Artikel, Beschreibung oder Anzeigename.</summary>
    private static string TastenName(Key k)
    {
        // The name is taken from the first non-blank of article name, Description and
        // DisplayMember, and falls back to the numbered AZ_TasteNr text.
        var name = k.DrinkArticle?.Name;
        if (string.IsNullOrWhiteSpace(name)) name = k.Description;
        if (string.IsNullOrWhiteSpace(name)) name = Sicher(() => k.DisplayMember);
        return Text(name, string.Format(V2Texte.AZ_TasteNr, k.SequenceNumber));
    }

    /// <summary>
    /// Location text for a key without a CAN node. Types not listed use the CAN text when ParentId
    /// is above 0 and the module label otherwise.
    /// </summary>
    private static string TastenOrt(Key k) => k.Type switch
    {
        KeyTypeEnum.DEVICE          => string.Format(V2Texte.AZ_AnGeraet, k.ParentId),
        KeyTypeEnum.TOUCH_AND_POUR  => string.Format(V2Texte.AZ_AnGeraet, k.ParentId),
        KeyTypeEnum.PIECES => string.Format(V2Texte.AZ_AnWaage, k.ParentId),
        KeyTypeEnum.POURER       => V2Texte.AZ_Portionierer,
        KeyTypeEnum.CODECAP        => "CodeCap",
        _                           => k.ParentId > 0 ? string.Format(V2Texte.AZ_AnCan, k.ParentId) : Ausgabetexte.Modul,
    };

    /// <summary>
    /// Display label for a key type; any type not listed gets the generic AZ_Taste text.
    /// </summary>
    private static string TastenTyp(KeyTypeEnum t) => t switch
    {
        KeyTypeEnum.DEVICE          => V2Texte.AZ_Geraetetaste,
        KeyTypeEnum.MODULE       => V2Texte.AZ_Buchungstaste,
        KeyTypeEnum.TAPPOOL        => V2Texte.AZ_Zapfpooltaste,
        KeyTypeEnum.TAP             => V2Texte.AZ_Zapftaste,
        KeyTypeEnum.POURER       => V2Texte.AZ_Portionierer,
        KeyTypeEnum.START      => V2Texte.AZ_StartStopp,
        KeyTypeEnum.PIECES => V2Texte.AZ_Stueckgut,
        KeyTypeEnum.CONTAINER      => V2Texte.AZ_Offenausschank,
        KeyTypeEnum.CREDIT_VIEW         => V2Texte.AZ_Guthabenanzeige,
        KeyTypeEnum.TOUCH_AND_POUR  => "Touch&Pour",
        KeyTypeEnum.CODECAP        => "CodeCap",
        KeyTypeEnum.NAVIGATION => V2Texte.AZ_Navigation,
        KeyTypeEnum.VNC_CASH   => V2Texte.AZ_KasseVnc,
        KeyTypeEnum.SELF_INFO => V2Texte.AZ_SelfserviceInfo,
        _                           => V2Texte.AZ_Taste,
    };

    /// <summary>
    /// Display label for a valve type; any type not listed gets the generic valve text.
    /// </summary>
    internal static string VentilTyp(ValveTypeEnum t) => t switch
    {
        ValveTypeEnum.STOP  => V2Texte.AZ_Absperrventil,
        ValveTypeEnum.PUMP            => V2Texte.AZ_Pumpe,
        ValveTypeEnum.CALL  => V2Texte.AZ_VentilAbruf,
        ValveTypeEnum.POWER_LOCKED       => V2Texte.AZ_Tuerschloss,
        ValveTypeEnum.MIX   => V2Texte.AZ_ZapfventilMix,
        ValveTypeEnum.SWITCHING => V2Texte.AZ_Schaltventil,
        ValveTypeEnum.CODE_CAP        => "CodeCap",
        ValveTypeEnum.ACTUATOR        => V2Texte.AZ_Aktor,
        ValveTypeEnum.GAS_CONTROL    => V2Texte.AZ_Gasdruck,
        ValveTypeEnum.VENTING => V2Texte.AZ_Entlueftung,
        ValveTypeEnum.WATER_FLUSHING => V2Texte.AZ_Wasserspuelung,
        ValveTypeEnum.CLEANING_CONCENTRAT_VALVE   => V2Texte.AZ_Reinigungskonzentrat,
        ValveTypeEnum.RESERVE_CLEANING_VALVE  => V2Texte.AZ_ReserveReinigung,
        ValveTypeEnum.SIGNALING_OUTPUT => V2Texte.AZ_Signalausgang,
        ValveTypeEnum.AUXILIARY_PUMP => V2Texte.AZ_Hilfspumpe,
        _                             => Ausgabetexte.Valve,
    };

    /// <summary>
    /// Label for a layout type; any type not listed shows the enum name itself.
    /// </summary>
    private static string LeitungsTyp(TapLayoutTypeEnum t) => t switch
    {
        TapLayoutTypeEnum.TAP_POOL              => Ausgabetexte.TapPool,
        TapLayoutTypeEnum.MIX_MAIN_INGEDIENT   => V2Texte.AZ_Hauptzutat,
        TapLayoutTypeEnum.MIX_ADDITION_DOSED    => Ausgabetexte.TapLayoutTypeEnum_MIX_ADDITION_DOSED,
        TapLayoutTypeEnum.MIX_ADDITION_MANUAL   => Ausgabetexte.TapLayoutTypeEnum_MIX_ADDITION_MANUAL,
        TapLayoutTypeEnum.MIX_MAIN_TAP_INGREDIENT => V2Texte.AZ_HauptzutatZapfhahn,
        TapLayoutTypeEnum.KONTROLL        => V2Texte.AZ_Kontrollzaehler,
        _                                       => t.ToString(),
    };

    /// <summary>
    /// Recipe role text. Each format receives the step number first and then the step amount in ml,
    /// or the ratio with up to two decimals; a type not listed shows only "n.".
    /// </summary>
    private static string RezeptText(MixSequence ms) => ms.Type switch
    {
        MixSequenceTypeEnum.MAIN_PRODUCT          => string.Format(V2Texte.AZ_RezeptHaupt, ms.SequenceNumber, ms.StepAmountMl),
        MixSequenceTypeEnum.WITH_MAIN_PRODUCT   => string.Format(V2Texte.AZ_RezeptMitHaupt, ms.SequenceNumber, ms.StepAmountMl),
        MixSequenceTypeEnum.ADMIXTURE_LIMITED         => string.Format(V2Texte.AZ_RezeptBeimischung, ms.SequenceNumber, ms.AdditionRatio.ToString("0.##", Kultur)),
        MixSequenceTypeEnum.ADMIXTURE_NOT_LIMITED        => string.Format(V2Texte.AZ_RezeptBeimischungManuell, ms.SequenceNumber),
        MixSequenceTypeEnum.PAUSE                    => string.Format(V2Texte.AZ_RezeptPause, ms.SequenceNumber),
        _                                            => ms.SequenceNumber + ".",
    };

    /// <summary>
    /// A valve group is named after a display whose bus number equals the group id, if the domain
    /// has one. Otherwise group 1 gets its own fixed text and any other group the numbered one.
    /// </summary>
    private static string GruppenTitel(int gruppe, DomaenenDaten domaene)
    {
        var display = domaene.Teilnehmer.FirstOrDefault(t => t.IstDisplay && t.Teil.Bus == gruppe);
        if (display != null) return string.Format(V2Texte.AZ_DisplayGruppe, gruppe, display.Teil.Name);
        return gruppe == 1 ? V2Texte.AZ_Ventilgruppe1 : string.Format(V2Texte.AZ_VentilgruppeNr, gruppe);
    }

    /// <summary>Kurzbeschreibung der Sperre.</summary>
    private static string? LockText(LockDisplayLock? l) => Sicher(() => l?.GetShortDescription());

    /// <summary>
    /// Blank or whitespace-only input gives the fallback text; anything else is returned trimmed.
    /// </summary>
    private static string Text(string? s, string ersatz) => string.IsNullOrWhiteSpace(s) ? ersatz : s.Trim();

    /// <summary>
    /// Prüfliste: alle Bauteile mit Modul, Steckplatz und Art, dazu je Domäne die Zusammenfassung –
    /// zur Gegenprüfung der Auswertung.
    /// </summary>
    public string Bericht()
    {
        // Output is indented two, four and six spaces for participant and module, group, and
        // strand or key lines. Parts print through their own ToString.
        var b = new System.Text.StringBuilder();
        b.AppendLine("Anlagen-Modell " + Datei);
        foreach (var d in Domaenen)
        {
            b.AppendLine("Domäne " + d.Nr + " " + d.Name + ": " + d.Teilnehmer.Count + " Teilnehmer, " + d.Module.Count + " Module");
            foreach (var t in d.Teilnehmer)
                b.AppendLine("  Bus " + t.Teil.Bus + " " + t.Teil.Name + " [" + t.Platine + "] " + t.Besitzer + (t.Terminiert ? " term." : "")
                             + "  " + string.Join(", ", t.Belegungen.Select(b => b.Art + " " + b.Belegt + "/" + b.Max)));
            foreach (var m in d.Module)
            {
                b.AppendLine("  Modul " + m.Nr + " " + m.Name);
                foreach (var g in m.Gruppen)
                {
                    b.AppendLine("    Gruppe " + g.Titel + (g.Ziel != null ? " → " + g.Ziel : ""));
                    foreach (var s in g.Straenge)
                        b.AppendLine("      " + s.Titel + " (" + s.Typ + ") " + s.Leermelder + " → " + s.Zaehler + " → " + s.Ventil);
                    foreach (var t in g.Tasten)
                        b.AppendLine("      Taste " + t.Taste + ": " + string.Join("; ", t.Straenge.Select(x => x.Strang.Titel + " " + x.Rolle)));
                }
                foreach (var v in m.Querverbindungen)
                    b.AppendLine("    Quer " + v.Art + ": " + v.Von + " → " + v.Nach + " " + v.Text);
                foreach (var bg in m.Baugruppen)
                    b.AppendLine("    Baugruppe " + bg.Titel + " " + bg.Untertitel + (bg.Kopf != null ? " " + bg.Kopf : "") + ": "
                                 + string.Join("; ", bg.Glieder.Select(g => g.Rolle + " " + (g.Teil?.ToString() ?? g.Info))));
                foreach (var u in m.NichtZugeordnet) b.AppendLine("    nicht zugeordnet: " + u);
            }
        }
        var alle = AlleBauteile;
        // Counts every registered part across all domains, including those that no line above
        // mentions.
        b.AppendLine("Bauteile gesamt " + alle.Count + ", davon nicht verwendet " + alle.Count(b => !b.Verwendet));
        return b.ToString();
    }
}
