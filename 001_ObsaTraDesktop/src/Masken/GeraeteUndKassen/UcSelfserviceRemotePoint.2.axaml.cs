/*
 * Runs a panel of labelled fields. Each field pairs a visibility flag, a label looked up in
 * Marken.Model by key, and an editable text or drop-down value, all exposed as observable
 * properties for binding. The one command, CrtPluList, reads a PLU number from a key file and
 * pulls the matching line groups out of two XML files in the plugin folder. It writes the
 * collected lines into one output file and hands it to CopyPdfNew. CopyPdfNew checks for a default
 * printer and its flags, then sends the file to the printer helper, prints it through the shell or
 * opens it with explorer, queuing it for deletion on some paths.
 */
using Avalonia;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaTra.Desktop.Masken.Moduleinstellungen;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using static ObsaTra.Desktop.Als2000.Plugins;
using static ObsaTra.Desktop.Masken.Moduleinstellungen.UcDuplicateModulinstallation;

namespace ObsaTra.Desktop.Masken.GeraeteUndKassen;

public partial class UcSelfserviceRemotePointViewModel : BaseUserControlViewModel
{
    /// <summary>
    /// The toolkit generates a public ClientKeySichtbar property with change notification from this
    /// field. Every Sichtbar, Edt and Drp field below follows the same pattern, and each Lbl text
    /// is fetched from Marken.Model on every read.
    /// </summary>
    [ObservableProperty]
    private bool _ClientKeySichtbar;

    public string LblClientKey => Marken.Model["lblClientKey"];
    [ObservableProperty]
    private string _EdtClientKey;

    [ObservableProperty]
    private bool _SystemKeySichtbar;

    public string LblSystemKey => Marken.Model["lblSystemKey"];    
    [ObservableProperty]
    private string _EdtSystemKey;

    [ObservableProperty]
    private bool _PluSichtbar;

    public string LblPlu => Marken.Model["lblPlu"];
    [ObservableProperty]
    private string _EdtPlu;

    /// <summary>
    /// The toolkit generator exposes this to the view as CrtPluListCommand. Any exception in the
    /// steps below is caught and discarded, so a failed read ends the command without writing or
    /// printing.
    /// </summary>
    [RelayCommand]
    private void CrtPluList()
    {
        try
        {
            // The output starts with this fixed header line, and every match below is appended
            // after it with CRLF separators.
            string gesamterText = "Bitte geben Sie eine druckbare Liste aller PLU (*.pdf) ein!";
            JObject jObjectGesamt = new JObject();
            // Stays 0 when systemKey.txt is missing or has no PLU= entry, so the searches below
            // then look for EAN0 and PLU=0;.
            int PLU = 0;
            List<string> geaendertePlu = new List<string>();
            if (File.Exists(@".\rulesSCO\systemKey.txt"))
            {
                string systemKeyinhalt = File.ReadAllText(@".\rulesSCO\systemKey.txt");
                // The key file is read as semicolon-separated entries. If several contain PLU=,
                // the last one wins, and a non-numeric value throws from int.Parse.
                string[] parts = systemKeyinhalt.Split(';');
                foreach (var item in parts)
                {
                    if (item.IndexOf("PLU=") > -1)
                    {
                        PLU = int.Parse(item.Replace("PLU=", ""));
                        Debug.WriteLine("PLU gefunden = " + PLU);
                    }
                }
            }
            // The first pass over S201_EAN.xml only measures line widths and appends nothing to
            // the output.
            string dateipfad = TraceIO.WorkingDir() + "/Plugins/NCRSelfserviceRemotePoint/plu/S201_EAN.xml";
            string content = File.ReadAllText(dateipfad);
            string[] partsEachLine = content.Split('\n');
            string line = String.Empty;
            int maxWidth = 0;
            int anzahlGroesser20 = 0;
            // spaltenbreite starts at 20 and only grows, and anzahlGroesser20 counts each time a
            // line beats the current width, not every line above 20. Example: lines of 25, 22 and
            // 30 characters give counts 1, 1, 2 and a final width of 30.
            int spaltenbreite = 20;
            for (int i = 0; i < partsEachLine.Length; i++)
            {
                line = partsEachLine[i];
                // IndexOf > 0 requires the marker after the first character, so a line beginning
                // with it is not matched. On a match, the two lines above it are measured.
                if (line.IndexOf("EAN" + PLU) > 0)
                {
                    line = partsEachLine[i - 1];
                    if (line.Length > maxWidth) maxWidth = line.Length;
                    if (line.Length > spaltenbreite) anzahlGroesser20++;
                    if (line.Length > spaltenbreite) spaltenbreite = line.Length;
                    line = partsEachLine[i - 2];
                    if (line.Length > maxWidth) maxWidth = line.Length;
                    if (line.Length > spaltenbreite) anzahlGroesser20++;
                    if (line.Length > spaltenbreite) spaltenbreite = line.Length;
                }

            }
            // The number of lines copied per PLU group depends on the widest measured line: under
            // 30 characters gives 20, under 60 gives 15, otherwise 10. maxWidth does not change
            // inside this loop, so every pass uses the same value.
            int counter = 10;
            for (int i = 0; i < partsEachLine.Length; i++)
            {
                if (maxWidth < 60) counter = 15;
                if (maxWidth < 30) counter = 20;
                line = partsEachLine[i];
                // A match copies the three lines above plus counter lines starting at the matching
                // one. The line just above, with GHP= removed and trimmed, is kept as a value to
                // look up in the second file.
                if (line.IndexOf("PLU=" + PLU + ";") > 0)
                {
                    gesamterText = gesamterText + "\r\n" + partsEachLine[i - 3];
                    gesamterText = gesamterText + "\r\n" + partsEachLine[i - 2];
                    gesamterText = gesamterText + "\r\n" + partsEachLine[i - 1];
                    for (int j = 0; j < counter; j++)
                        gesamterText = gesamterText + "\r\n" + partsEachLine[i + j];
                    Debug.WriteLine("Gruppe = " + partsEachLine[i - 3]);
                    Debug.WriteLine("Gruppe = " + partsEachLine[i - 2]);
                    Debug.WriteLine("Gruppe = " + partsEachLine[i - 1]);
                    Debug.WriteLine("Line = " + partsEachLine[i]);
                    geaendertePlu.Add(partsEachLine[i - 1].Replace("GHP=", "").Trim());
                }
                // Every line with <PLU id= after its first character also appends 22 lines
                // starting there, whatever the PLU number is.
                if (line.IndexOf("<PLU id=") > 0)
                {
                    for (int j = 0; j < 22; j++)
                        gesamterText = gesamterText + "\r\n" + partsEachLine[i + j];
                }
            }
            // Second file: every line widens the measures. Each line containing <plu>value</plu>
            // for a collected value appends itself and the three lines above, once per matching
            // value, so duplicates in the list append it twice.
            dateipfad = TraceIO.WorkingDir() + "/Plugins/NCRSelfserviceRemotePoint/plu/PLU-list-007.xml";
            content = File.ReadAllText(dateipfad);
            partsEachLine = content.Split('\n');
            line = String.Empty;
            for (int i = 0; i < partsEachLine.Length; i++)
            {
                line = partsEachLine[i];
                if (line.Length > maxWidth) maxWidth = line.Length;
                if (line.Length > spaltenbreite) anzahlGroesser20++;
                if (line.Length > spaltenbreite) spaltenbreite = line.Length;
                foreach (var plu in geaendertePlu)
                {
                    if (line.IndexOf("<plu>" + plu + "</plu>") > -1)
                    {

                        gesamterText = gesamterText + "\r\n" + partsEachLine[i - 3];
                        gesamterText = gesamterText + "\r\n" + partsEachLine[i - 2];
                        gesamterText = gesamterText + "\r\n" + partsEachLine[i - 1];
                        gesamterText = gesamterText + "\r\n" + partsEachLine[i];
                        Debug.WriteLine("i-3 = " + partsEachLine[i - 3]);
                        Debug.WriteLine("i-2 = " + partsEachLine[i - 2]);
                        Debug.WriteLine("i-1 = " + partsEachLine[i - 1]);
                        Debug.WriteLine("i-0 = " + partsEachLine[i]);
                        if (line.Length > maxWidth) maxWidth = line.Length;
                        if (line.Length > spaltenbreite) anzahlGroesser20++;
                        if (line.Length > spaltenbreite) spaltenbreite = line.Length;
                    }
                }
            }

            Debug.WriteLine("spaltenbreite = " + spaltenbreite);
            Debug.WriteLine("anzahlGroesser20 = " + anzahlGroesser20);
            Debug.WriteLine("maxWidth = " + maxWidth);
            // The collected text is written as UTF-8 into dictrgs.pdf, replacing any earlier file.
            // It is then passed on with format seitenFormate + 1, no direct print, and Ueberlaenge
            // set when the text exceeds 500 characters.
            string dateiname = TraceIO.WorkingDir() + "/Plugins/NCRSelfserviceRemotePoint/plu/dictrgs.pdf";
            StreamWriter writer = new StreamWriter(dateiname, false, Encoding.UTF8);
            writer.WriteLine(gesamterText);
            writer.Close();
            CopyPdfNew(dateiname, (Drucker.seitenFormate + 1), false, "Liste der PLU wird gedruckt:", gesamterText.Length > 500, spaltenbreite, anzahlGroesser20);
        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Works in two stages: the block below handles the no-default-printer case, and the code after
    /// it prints only when a printer name was found. Column width is applied first so that every
    /// path uses it.
    /// </summary>
    public static void CopyPdfNew(string Pdf_Datei_Pfad, int drukFormat, bool asPrint, string tmpStr, bool Ueberlaenge, int spaltenbreite, int anzahlGroesser20)
    {
        Drucker.SetzeSpaltenbreite(spaltenbreite);
        string Printer_Name = string.Empty;
        {
            Printer_Name = Drucker.DefaultDrucker();
            // An empty printer name selects the no-printer handling, where asPrint chooses between
            // printing and opening the file.
            if (Printer_Name.Length == 0)
            {
                if (asPrint)
                {
                    // Only the receipt format goes through the shell print verb; every other
                    // format goes to the printer helper.
                    if (drukFormat == Drucker.printQuittung)
                    {
                        Process process = new Process();
                        process.StartInfo.FileName = Pdf_Datei_Pfad;
                        process.StartInfo.Verb = "Print";
                        process.StartInfo.UseShellExecute = true;
                        process.StartInfo.RedirectStandardOutput = false;
                        process.StartInfo.CreateNoWindow = true;
                        bool gestartet = false;
                        try
                        {
                            gestartet = process.Start();
                        }
                        catch (Exception)
                        {
                        }
                        // Reads stdout to the end only when it is redirected and the process
                        // started; then this call blocks until the started process closes its
                        // output. The file is queued for deletion only if
                        // "<printer>\spool" exists.
                        if (gestartet && process.StartInfo.RedirectStandardOutput && File.Exists(process.StandardOutput.ReadToEnd().Replace("Printing " + Pdf_Datei_Pfad, "").Replace("on ", "").Trim() + "\\spool"))
                        {
                            Drucker.FileDeleteQueue.Add(Pdf_Datei_Pfad.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            // With Ueberlaenge, the helper gets the fixed textdatei.txt in the
                            // working directory instead of the passed file. Otherwise it gets the
                            // path with a trailing newline.
                            if (Ueberlaenge)
                            {
                                Drucker.drucker.DruckerAnzeige(TraceIO.WorkingDir() + "/textdatei.txt");
                            }
                            else
                            {
                                Drucker.drucker.DruckerAnzeige(Pdf_Datei_Pfad.ToString() + "\n");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message form is built from the caller's text and the exception
                            // message; nothing else is done with it here.
                            FrmMeldung frmMeldung = new FrmMeldung(tmpStr + "\n" + ex.Message, com.IMeldungTyp.ERROR, com.IMeldungIcon.ERROR);
                        }
                    }
                }
                else
                {
                    // AnzahlDialogWin acts as a one-at-a-time guard: while another dialog is
                    // counted, the call returns without opening anything. Every path after the
                    // increment decrements it exactly once, whether the start succeeds or throws.
                    if (MemberMain.AnzahlDialogWin > 0)
                    {
                        return;
                    }
                    MemberMain.AnzahlDialogWin++;
                    
                    Process myProcess = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "explorer.exe",
                            Arguments = "\"" + Pdf_Datei_Pfad + "\"",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        }
                    };

                    // An existing file is queued for deletion before it is opened. Without
                    // Ueberlaenge, this branch opens it and returns whether or not the start
                    // succeeds.
                    if (File.Exists(Pdf_Datei_Pfad))
                    {
                        Drucker.FileDeleteQueue.Add(Pdf_Datei_Pfad.ToString());
                        if (Ueberlaenge == false)
                        {
                            try
                            {
                                myProcess.Start();
                                MemberMain.AnzahlDialogWin--;
                            }
                            catch (Exception)
                            {
                                MemberMain.AnzahlDialogWin--;
                            }
                            return;
                        }
                    }
                    // Reached with Ueberlaenge set or with a missing file. A missing file skips
                    // the start and only releases the guard.
                    Language = "DE";
                    if (File.Exists(Pdf_Datei_Pfad))
                    {
                        try
                        {
                            myProcess.Start();
                            MemberMain.AnzahlDialogWin--;
                            return;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    MemberMain.AnzahlDialogWin--;
                }
            }
            else
            {
                try
                {
                    // With a default printer, explorer is opened on the file path with that
                    // substring removed, and execution continues to the print step below.
                    Process.Start("explorer.exe", "/root,\"" + Pdf_Datei_Pfad.Replace("skschank_reportewintab_", "") + "\"");
                }
                catch (Exception)
                {
                }
            }
        }
        // Ends here when no default printer was found, so the steps below run only with a printer
        // name.
        if (Printer_Name.Trim().Length <= 0)
        {
            return;
        }
        try
        {
            if (asPrint)
            {
                try
                {
                    if (Ueberlaenge)
                    {
                        Drucker.drucker.DruckerAnzeige(TraceIO.WorkingDir() + "/textdatei.txt");
                    }
                    else
                    {
                        Drucker.drucker.DruckerAnzeige(Pdf_Datei_Pfad.ToString() + "\n");
                    }
                }
                catch (Exception ex2)
                {
                    FrmMeldung frmMeldung2 = new FrmMeldung(tmpStr + "\n" + ex2.Message, com.IMeldungTyp.ERROR, com.IMeldungIcon.ERROR);
                }
            }
            else
            {
                // A nonzero result from the manual-print check stops before anything is sent to
                // the printer.
                if (ManuellerDruck.isManuellerDruck([Pdf_Datei_Pfad]) != 0)
                {
                    return;
                }
                // The file is started with the PDFCreator print verb and its whole output is read,
                // which blocks until the process closes stdout. With the Printing prefix and on
                // removed, the output is taken as a directory, and the file is queued for deletion
                // only if its spool subfolder exists.
                Process process2 = new Process();
                process2.StartInfo.FileName = Pdf_Datei_Pfad;
                process2.StartInfo.Verb = "Print PDFCreator";
                process2.StartInfo.CreateNoWindow = true;
                process2.StartInfo.RedirectStandardOutput = true;
                process2.Start();
                if (File.Exists(process2.StandardOutput.ReadToEnd().Replace("Printing " + Pdf_Datei_Pfad, "").Replace("on ", "").Trim() + "\\spool"))
                {
                    Drucker.FileDeleteQueue.Add(Pdf_Datei_Pfad.ToString());
                }
            }
        }
        catch (Exception ex3)
        {
            // Any failure in the print step, including a failing process start, is only written to
            // the console.
            Console.WriteLine(ex3);
        }
    }

    [ObservableProperty]
    private bool _LocationUuidSichtbar;

    public string LblLocationUuid => Marken.Model["lblLocationUuid"];
    [ObservableProperty]
    private string _EdtLocationUuid;

    [ObservableProperty]
    private bool _ServerPortSichtbar;

    public string LblServerPort => Marken.Model["lblServerPort"];
    [ObservableProperty]
    private string _EdtServerPort;

    [ObservableProperty]
    private bool _TimeoutSichtbar;

    public string LblTimeoutCommunication => Marken.Model["lblTimeoutCommunication"];
    [ObservableProperty]
    private string _EdtTimeoutCommunication;

    /// <summary>
    /// One visibility flag covers all three Tipos fields below.
    /// </summary>
    [ObservableProperty]
    private bool _TiposSichtbar;

    public string LblTiposSysNo => Marken.Model["lblTiposSysNo"];
    [ObservableProperty]
    private string _EdtTiposSysNo;

    public string LblTiposPers => Marken.Model["lblTiposPers"];
    [ObservableProperty]
    private string _EdtTiposPers;

    public string LblTiposTable => Marken.Model["lblTiposTable"];
    [ObservableProperty]
    private string _EdtTiposTable;

    [ObservableProperty]
    private bool _PaymentAskZvtSichtbar;

    public string LblPaymentAskZvt => Marken.Model["lblPaymentAskZvt"];
    /// <summary>
    /// Get-only, so the drop-down choices can be assigned only in a constructor; the selected entry
    /// is held in DrpPaymentAskZvt.
    /// </summary>
    public List<string> PaymentAskZvtItems { get; }
    [ObservableProperty]
    private string _DrpPaymentAskZvt;

    [ObservableProperty]
    private bool _ServiceMapIdSichtbar;

    public string LblServiceMapId => Marken.Model["lblServiceMapId"];
    [ObservableProperty]
    private string _EdtServiceMapId;

    [ObservableProperty]
    private bool _OnlyCheckedInSichtbar;

    public string LblOnlyCheckedIn => Marken.Model["lblOnlyCheckedIn"];
    /// <summary>
    /// Same pattern as PaymentAskZvtItems, with the selection held in DrpOnlyCheckedIn.
    /// </summary>
    public List<string> OnlyCheckedInItems { get; }
    [ObservableProperty]
    private string _DrpOnlyCheckedIn;
}
