using System.Linq;
using ObsaTra.Model;

namespace ObsaTra.Desktop;

internal static partial class StartArgumente
{
    /// <summary>
    /// Testlauf (<c>--testlauf</c>): ein Startskript steuert das Programm; nichts geht an
    /// Server oder Geräte, und die Einstellungen bleiben unberührt.
    /// </summary>
    internal static bool TestLauf { get; set; }

    /// <summary>
    /// Wertet die Startparameter vor dem Aufbau des Hauptfensters aus. True, wenn der Start
    /// zuerst den Login verlangt: ohne gespeicherte Anmeldung oder nach 30 Tagen ohne Login,
    /// auch im Testlauf.
    /// </summary>
    internal static bool VorDemStart(string[] args)
    {
        TestLauf = args.Contains("--testlauf");
        return UserLogin.Instance.LoginNessesery();
    }
}
