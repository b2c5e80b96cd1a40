/*
 * Reacts to edits in the CAN node editor by updating the working copy cloneCircuitBoard and
 * raising change flags that other code reads later. Each handler is a partial hook that runs when
 * its bound property changes, and most return early while _anzeigen is set, so values written
 * while the form is being filled do not count as user edits. Changing the board type picks a new
 * board and then refreshes addresses. FillMaxCleanerDips turns four state bits into images and
 * labels for two DIP switches.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Platform.Storage;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SkiaSharp;
using Svg.Skia;
using System.Linq;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Export;
using ObsaTra.Model.InitData;
using System.Text.Json;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Avalonia.Layout;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Imaging;

namespace ObsaTra.Desktop.Masken.SystemComponents.CanTeilnehmer
{
    public partial class UcCanNodeViewModel : MaskeViewModel
    {
        #region Initialisierungen / Anzeige-Logik

        partial void OnDrpCircuitBoardTypeChanged(SelectorItem? value)
        {
            // A null selection or a missing working copy leaves everything unchanged.
            if (_anzeigen || value == null || cloneCircuitBoard == null) return;

            // Boards flagged DoNotTouch, and boards outside new-creation mode, keep their board
            // when the type changes.
            if (NeuAnlageModus && !cloneCircuitBoard.CanNode.DoNotTouch)
            {
                // The candidate list is read for the newly chosen type before FillDrpCircuitBoard
                // refills the drop-down, and its first entry becomes the new board.
                var alteLaufkarte = GetSelectableCircuitBoards((CircuitBoardTypeEnum)value.Id).ToList();

                FillDrpCircuitBoard(true); // im NeuAnlageModus 

                if (alteLaufkarte.Count > 0)
                {
                    SetCircuitBoard(alteLaufkarte[0]);
                    // Setting _anzeigen around the drop-down assignment stops
                    // OnDrpCircuitBoardChanged from starting PlatineGewaehltAsync a second time
                    // for a board already applied by SetCircuitBoard.
                    _anzeigen = true;
                    DrpCircuitBoard = CircuitBoardItems.FirstOrDefault();
                    _anzeigen = false;

                    // Addresses are refilled only after the board is replaced, because the address
                    // list is built from cloneCircuitBoard.
                    FillAddresses(cloneCircuitBoard);
                    NachPlatinenwechsel();
                }
            }
        }

        partial void OnDrpCircuitBoardChanged(SelectorItem? value)
        {
            if (_anzeigen || value == null || cloneCircuitBoard == null) return;

            // The async board selection is started here but not awaited.
            PlatineGewaehltAsync(value);
        }

        partial void OnDrpAddressChanged(SelectorItem? value)
        {
            if (_anzeigen || value == null || cloneCircuitBoard == null) return;

            // The bus address only changes the node when a new node is being created and it is not
            // a duplicate. InitSmartProduct then reinitialises the node, and its description is
            // copied back into the edit field.
            if (NeuAnlageModus && !DuplicateMode)
            {
                cloneCircuitBoard.CanNode.BusId = value.Id;
                InitDataManager.Instance.InitSmartProduct(cloneCircuitBoard);
                EdtDescription = cloneCircuitBoard.CanNode.Description;
            }
        }

        partial void OnDrpDisplaysAndMainLocksChanged(LockDisplayLock? value)
        {
            if (!_anzeigen && value != null && cloneCircuitBoard != null)
            {
                // A lock choice is written only to boards that have a lock; on other boards the
                // selection is ignored.
                if (cloneCircuitBoard.HasLock)
                    cloneCircuitBoard.CanNode.LockDisplayLock = value;
            }
        }

        partial void OnEdtFillContainerLitersChanged(decimal? value)
        {
            if (!_anzeigen) fillContainerChanged = true;
        }

        partial void OnEdtBaseLoadNumberChanged(decimal? value)
        {
            // The tuning handlers call TuningGeaendert without checking _anzeigen here.
            TuningGeaendert();
        }

        partial void OnEdtMaxAllowedActiveChanged(decimal? value)
        {
            TuningGeaendert();
        }

        partial void OnEdtWaitFirstSwitchingSecondsChanged(decimal? value)
        {
            TuningGeaendert();
        }

        partial void OnEdtWaitFurtherSwitchingSecondsChanged(decimal? value)
        {
            TuningGeaendert();
        }

        partial void OnEdtEmergencySetPressurePercentChanged(decimal? value)
        {
            TuningGeaendert();
        }

        partial void OnEdtDrainTimeSecondsChanged(decimal? value)
        {
            TuningGeaendert();
        }

        partial void OnChkPressureSensorThresholdViaPotiChanged(bool value)
        {
            // _viaPotiSperre lets code set the checkbox without triggering this handler.
            if (_viaPotiSperre || _anzeigen) return;

            if (value)
            {
                // When the potentiometer sets the threshold, the stored switching threshold is
                // reset to 0.
                SetPressureSensorSwitchingThreshold(0);
            }
            else
            {
                // The threshold button is enabled again only if a pressure sensor is present.
                BtnPressureThresholdEnabled = pressureSensor != null;
                tuningChanged = true;
            }
        }

        partial void OnChkBarrelLineChanged(bool value)
        {
            if (_anzeigen) return;

            // The extra barrel line fields are shown only when the line is checked and no
            // subscription can be offered instead.
            BarrelLineFieldsVisible = value && !CanOfferBarrelLineSubscription();
            fwLineChanged = true;
        }

        partial void OnEdtBarrelLineDescriptionChanged(string? value)
        {
            if (!_anzeigen) fwLineChanged = true;
        }

        partial void OnEdtBarrelLineCountChanged(decimal? value)
        {
            if (!_anzeigen) fwLineChanged = true;
        }

        partial void OnChkEdtUmschaltdruckChanged(bool value)
        {
            if (_fwSperre || _anzeigen) return;

            // The switch-over pressure button is enabled only while the checkbox is unchecked.
            BtnEdtUmschaltdruckEnabled = !value;

            pressureSensorSwitchingThresholdChanged = true;
        }

        #endregion

        private sealed partial record Start(bool AutoCleaning, bool Terminated, int BusId, string Lock, string Description, int Board, 
                            bool NodeInactive, string Z1, string Z2, string Z3, int KeyMode);

        /// <summary>
        /// Bits 43 and 44 describe SW1 and bits 45 and 46 describe SW2, with one bit per DIP. For
        /// example, if Bit43 is true and Bit44 is false, the labels read "SW1 Dip1 ON" and "SW1
        /// Dip2 OFF", and the info texts are sw1Dip1On and sw1Dip2Off.
        /// </summary>
        private void FillMaxCleanerDips(CanNodeStateInfo s, string sw1Dip1On, string sw1Dip1Off, string sw1Dip2On, string sw1Dip2Off, string sw2Dip1On, string sw2Dip1Off, string sw2Dip2On, string sw2Dip2Off)
        {
            PbxSw1 = Dip(s.Bit43, s.Bit44);
            LblSw1Dip1 = s.Bit43 ? "SW1 Dip1 ON" : "SW1 Dip1 OFF";
            LblSw1Dip1Info = s.Bit43 ? sw1Dip1On : sw1Dip1Off;
            LblSw1Dip2 = s.Bit44 ? "SW1 Dip2 ON" : "SW1 Dip2 OFF";
            LblSw1Dip2Info = s.Bit44 ? sw1Dip2On : sw1Dip2Off;
            PbxSw2 = Dip(s.Bit45, s.Bit46);
            LblSw2Dip1 = s.Bit45 ? "SW2 Dip1 ON" : "SW2 Dip1 OFF";
            LblSw2Dip1Info = s.Bit45 ? sw2Dip1On : sw2Dip1Off;
            LblSw2Dip2 = s.Bit46 ? "SW2 Dip2 ON" : "SW2 Dip2 OFF";
            LblSw2Dip2Info = s.Bit46 ? sw2Dip2On : sw2Dip2Off;
        }
    }
}
