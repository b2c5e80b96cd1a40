/*
 * Creates and saves a CAN node's circuit board from the edit mask. SaveAsync first updates and
 * validates the working copy cloneCircuitBoard. DoSaveDateAsync then writes the core record, the
 * special data and the follow-ups. Afterwards the saved node either closes a popup, becomes a new
 * menu tile, or refreshes the current form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using ObsaTra.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using Svg.Skia;
using Point = Avalonia.Point;
using Size = Avalonia.Size;
using ObsaTra.DataManager;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ReservoirKey = System.String;
using ObsaTra.Desktop.Menue;
using PdfSharp.Pdf;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer;

public partial class UcCanNodeViewModel : MaskeViewModel
{
    protected virtual async Task<bool> DoSaveDateAsync()
    {
        // A bus id of int.MinValue marks an unset bus, so saving stops with false after DataValid
        // runs.
        if (cloneCircuitBoard.CanNode.BusId == int.MinValue)
        {
            DataValid();
            return false;
        }

        TapPool pool = null;
        // Only a Holzfass board passes a tap pool. The pool is looked up by the board's module
        // number and the selected pool id, or by int.MinValue when no pool is selected.
        if (cloneCircuitBoard.IsHolzfass())
        {
            pool = GetDataLoader().GetTapPoolCtl()
                                  .GetReservoir()
                                  .GetSmartProduct(new DBKey(cloneCircuitBoard.ModuleNr, DrpTapPool?.Id ?? int.MinValue));
        }
        var result = circuitBoardCtl.SaveCore(cloneCircuitBoard, NeuAnlageModus, pool, out bool uniqueLockError);

        // A unique-lock error only shows a warning that includes the node's flow counter count.
        // The remaining saves still run.
        if (uniqueLockError)
        {
            int anzahl = GetDataLoader().GetFlowCounterCtl().GetFlowCounters(cloneCircuitBoard.CanNode).Count;
            FormUtils.ShowWarningAsync(String.Format(Ausgabetexte.HolzfassFlowCounterNotUnique, anzahl));
        }

        await FwSaveSpecialDataAsync(cloneCircuitBoard);
        await BaseLoadSaveSpecialDataAsync(cloneCircuitBoard);

        MaxCleanerSaveSpecialData(cloneCircuitBoard);

        circuitBoardCtl.SaveFollowUps(cloneCircuitBoard, NeuAnlageModus, DisplayMode, circuitBoardChanged);

        return result;
    }

    public async Task NeuanlageAsync()
    {
        // A null form connector leaves display mode false.
        DisplayMode = FormConnector?.FormConnectorEnum == FormConnectorEnum.CAN_NODE_ONLY_DISPLAY;
        SetNewEditMode(true);

        // Outside display mode the user must confirm a domain; declining resets the data and ends
        // the new entry.
        if (!DisplayMode && await FrageDomaeneAsync() == false)
        {
            ResetData();
            return;
        }
        SetEditable(LoadData());
        DisplayData();
        SetBottons();
    }

    public async Task<bool> SaveAsync()
    {
        bool result = false;
        if (cloneCircuitBoard == null) return false;
        UpdateData();

        // Editing an existing node suppresses domain messages during the save. Every normal return
        // after this point clears the flag again.
        if (!NeuAnlageModus)
        {
            ignoreDomMessages = true;
        }

        if (DataValid())
        {
            result = await DoSaveDateAsync();

            lastBusId = cloneCircuitBoard.CanNode.BusId;
            // The saved node is reloaded and set as the form connector's preset before any branch
            // runs.
            var canNode = canNodeCtl.GetReservoir().GetSmartProduct(cloneCircuitBoard.CanNode.DBKey, true);
            FormConnector.SetSmartProductPreset(canNode);

            if (PopupMode)
            {
                // In popup mode, an AP module not marked DoNotTouch also gets an MDB slave before
                // the popup closes.
                if (cloneCircuitBoard.CanNode.Type == CanNodeTypeEnum.DEVICE_AP_MODULE && cloneCircuitBoard.CanNode.DoNotTouch == false)
                {
                    circuitBoardCtl.CreateMdbSlave(cloneCircuitBoard);
                }

                ignoreDomMessages = false;
                PopupBeenden(canNode);                
                return result;
            }

            // For a new entry, a tile is added for any created MDB slave. Then a tile follows for
            // the saved product: the bare node in display mode, its circuit board otherwise.
            if (NeuAnlageModus)
            {
                if (cloneCircuitBoard.CanNode.Type == CanNodeTypeEnum.DEVICE_AP_MODULE && cloneCircuitBoard.CanNode.DoNotTouch == false)
                {
                    var mdbCtlr = circuitBoardCtl.CreateMdbSlave(cloneCircuitBoard);
                    Menue?.KachelHinzufuegen(DisplayMode ? mdbCtlr.CanNode : mdbCtlr);
                }
                var newProduct = DisplayMode ? (SmartProduct)canNode : circuitBoardCtl.GetCircuitBoard(canNode);
                cloneCircuitBoard = null;
                SetNewEditMode(false);
                ignoreDomMessages = false;
                Menue?.NeueKachel(newProduct);
                return result;
            }

            ResetData();
            FormConnector.SetSmartProductPreset(cloneCircuitBoard);
            if (cloneCircuitBoard != null)
                {
                FormConnector.Update( cloneCircuitBoard.CanNode.IsDisplay() ? cloneCircuitBoard.CanNode :  cloneCircuitBoard);
                // The matching tile shows the termination icon only while the board is terminated.
                var kachel = Menue?.FindeKachel(FormConnector.DBKey);
                if (kachel != null)
                    kachel.LayoutInfoBild = circuitBoardCtl.IsTerminated(cloneCircuitBoard) ? "Termination_On_16px" : null;
                }
        }
        ignoreDomMessages = false;
        return result;
    }
  

}
