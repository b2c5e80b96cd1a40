/*
 * Plain data types for a topology export, with no logic beyond two computed properties. A
 * DomaenenDaten holds its Teilnehmer and its ModulDaten. Each Teilnehmer wraps one Bauteil with
 * its Belegung counters. Each ModulDaten sorts Strang rows into StrangGruppe entries and also
 * lists Baugruppe heads with their Glieder, cross Verbindung links and unassigned parts. A Strang
 * refers to up to three Bauteil items, and a Bauteil can refer back to a Strang through ImStrang.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObsaTra.Desktop.Export
{
    /// <summary>Ein Bauteil (Strang oder Glied im Baum).</summary>
    public sealed class Bauteil
    {
        public required string Id { get; init; }
        public BauteilArt Art { get; init; }
        public required string Name { get; init; }
        public required string Typ { get; init; }
        public short Modul { get; init; }
        /// <summary>
        /// Bus and Steckplatz default to -1, which Adresse treats as not set.
        /// </summary>
        public int Bus { get; init; } = -1;
        public int Steckplatz { get; init; } = -1;
        /// <summary>
        /// Unlike the other Bauteil members, ImStrang and Verwendet have setters and can change
        /// after initialization.
        /// </summary>
        public Strang? ImStrang { get; set; }
        public bool Verwendet { get; set; }
        public string? Freigabe { get; init; }
        /// <summary>"CAN 2·12" / "CAN 2" / "CAN 2 Pos 12" / "Pos 12" oder null.</summary>
        public string? Adresse => Art switch {
            BauteilArt.Taste => Steckplatz < 0 ? null : Bus > 0 ? "CAN " + Bus + " Pos " + Steckplatz : "Pos " + Steckplatz,
            _ => Bus < 0 ? null : Steckplatz < 0 ? "CAN " + Bus : "CAN " + Bus + "·" + Steckplatz,
        };
        /// <summary>
        /// Appends Adresse in brackets. A Taste with Bus 2 and Steckplatz 12 prints as "Taste
        /// 'Name' [CAN 2 Pos 12]", and a Bus of 0 or less gives only "Pos 12". For any other kind,
        /// Bus 0 still gives "CAN 0", and only a negative Bus leaves out the bracket.
        /// </summary>
        public override string ToString() => Art + " '" + Name + "'" + (Adresse == null ? "" : " [" + Adresse + "]");
    }

    /// <summary>Ein Strang.</summary>
    public sealed class Strang
    {
        public required string Titel { get; init; }
        public required string Typ { get; init; }
        public string? Zusatz { get; init; }
        public Bauteil? Leermelder { get; init; }
        public Bauteil? Zaehler { get; init; }
        public Bauteil? Ventil { get; init; }
        /// <summary>
        /// Zeile is settable after initialization, unlike the other Strang members.
        /// </summary>
        public int Zeile { get; set; }
    }

    /// <summary>Eine Taste und ihre Einordnung in die Stränge.</summary>
    public sealed class TastenBezug
    {
        public required Bauteil Taste { get; init; }
        /// <summary>
        /// Each entry pairs a Strang with a free-text role, so one key can be listed under several
        /// strands.
        /// </summary>
        public List<(Strang Strang, string Rolle)> Straenge { get; } = [];
    }

    /// <summary>Gruppe mit ihren Strängen und Tasten.</summary>
    public sealed class StrangGruppe
    {
        public required string Titel { get; init; }
        public string? Untertitel { get; init; }
        public Bauteil? Ziel { get; init; }
        public List<Strang> Straenge { get; } = new();
        public List<TastenBezug> Tasten { get; } = new();
    }

    /// <summary>Baugruppe mit Kopf und Gliedern.</summary>
    public sealed class Baugruppe
    {
        public required string Titel { get; init; }
        public string? Untertitel { get; init; }
        public Bauteil? Kopf { get; init; }
        /// <summary>
        /// Each member is a tuple of role, part and an optional info text.
        /// </summary>
        public List<(string Rolle, Bauteil Teil, string? Info)> Glieder { get; } = new();
    }

    public sealed class Verbindung
    {
        public required Bauteil Von { get; init; }
        public required Bauteil Nach { get; init; }
        public VerbindungsArt Art { get; init; }
        public required string Text { get; init; }
    }

    public sealed class Belegung
    {
        public required string Art { get; init; }
        /// <summary>
        /// Belegt can change after construction, while Max is fixed at initialization.
        /// </summary>
        public int Belegt { get; set; }
        public int Max { get; init; }
    }

    public sealed class Teilnehmer
    {
        public required Bauteil Teil { get; init; }
        public required string Platine { get; init; }
        public required string Besitzer { get; init; }
        public bool Terminiert { get; init; }
        public bool Inaktiv { get; init; }
        public bool IstDisplay { get; init; }
        public List<Belegung> Belegungen { get; } = new();
    }

    public sealed class ModulDaten
    {
        public short Nr { get; init; }
        public required string Name { get; init; }
        public bool Terminiert { get; init; }
        public List<StrangGruppe> Gruppen { get; } = new();
        public List<Baugruppe> Baugruppen { get; } = new();
        public List<Verbindung> Querverbindungen { get; } = new();
        public List<Bauteil> NichtZugeordnet { get; } = new();

        /// <summary>Alle Stränge aus allen Gruppen.</summary>
        public IEnumerable<Strang> Straenge => Gruppen.SelectMany(g => g.Straenge);
    }

    public sealed class DomaenenDaten
    {
        public int Nr { get; init; }
        public required string Name { get; init; }
        public List<Teilnehmer> Teilnehmer { get; } = new();
        public List<ModulDaten> Module { get; } = new();
    }
}
