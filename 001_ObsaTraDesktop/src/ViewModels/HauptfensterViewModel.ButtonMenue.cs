using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using ObsaTra.Desktop.Menue;
using ObsaTra.Desktop.Werkzeuge;
using ObsaTra.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObsaTra.Desktop.ViewModels
{
    partial class HauptfensterViewModel
    {
        /// <summary>
        /// Rebuilds the button menu for the loaded configuration. An existing menu is saved first
        /// and then reused, so only the first call loads it from Config.
        /// </summary>
        private async Task CreateButtonMenue()
        {
            if (DatenGeladen == false) return;
            // Saving before the tree is rebuilt keeps unsaved changes from being lost when
            // CreateTree runs again on the same instance.
            if (ButtonMenue != null) await SaveButtonMenueAsync();

            if (ButtonMenue == null)
            {
                ButtonMenue = new();
                await ButtonMenue.LoadAsync(Config);
            }

            ButtonMenue.CreateTree();

            // The check function has to be registered before the menu is handed to TopMenue, so
            // the buttons added below can use it.
            Functions.AddButtonMenuePrueffunction(Modules);

            ButtonMenue.ViewModel = this;
            // Button clicks come back through ButtonExecuteAmin, where admin-only IDs are checked
            // before anything else runs.
            TopMenue.SetButtonMenue(ButtonMenue, ButtonExecuteAmin);
            List<ButtonData> buttons = [
                new ButtonData (ButtonDataID.AddLast,"Hinzufügen ans Ende",  TypeData.Functions, Functions.ButtonMenueAddLast),
                new ButtonData (ButtonDataID.InsertBefore, "Vor Auswahl einfügen", TypeData.Functions, Functions.ButtonMenueInsertBefore),
                new ButtonData (ButtonDataID.MoveLast, "An Ende verschieben", TypeData.Functions, Functions.ButtonMenueMoveLast),
                ];
            TopMenue.AddButtonData(buttons);
        }
        partial void OnButtonMenueChanged(ButtonMenue value)
        {
            OnPropertyChanged(nameof(HatButtonMenue));
        }


        // Daten des TopMenue, die den internen Dateinamen 
        // enthalten, sind ausgeblendet (nur für Admin sichtbar)
        private readonly short[] ADMIN_CHECK_TOP_MENUE_BUTTON_ID =
            [(short)ButtonDataID.SaveAsDesignFile, (short)ButtonDataID.SaveAsLocaleFile];
        /// <summary>
        /// Static, so each read asks Infopanele again. After a PIN entry the result can therefore
        /// change within one call.
        /// </summary>
        public static bool IstAdmin => Infopanele.ViewModel.CheckAdmin();

        public bool HatButtonMenue => ButtonMenue != null;

        [RelayCommand]
        private async Task ButtonExecuteAmin(short buttonDataID)
        {
            // Admin-Aktivitäten und Button-Menü hier,
            // allgemeine Aktivitäten in ButtonExecuteAsync

            if (Array.Exists(ADMIN_CHECK_TOP_MENUE_BUTTON_ID, 
                            id => id == buttonDataID)
                    && (IstAdmin == false))
            {
                await Admin.ViewModel.PinEingabe(null);
                if (IstAdmin == false) return;
            }
            HinweisMessage = null;

            if (buttonDataID == (short)ButtonDataID.AddLast)
            {
                // The ButtonMenue-specific IDs rely on ButtonMenue being set. They only exist
                // after CreateButtonMenue has passed them to TopMenue.
                ButtonMenue!.AddLastFromSelect();
            }
            else if (buttonDataID == (short)ButtonDataID.InsertBefore)
            {
                ButtonMenue!.InsertBeforeFromSelect();
            }
            else if (buttonDataID == (short)ButtonDataID.MoveLast)
            {
                ButtonMenue!.MoveLastFromSelect();
            }
            else
            {
                // All other IDs go to the general handler.
                await ButtonExecuteAsync(buttonDataID);
            }
        }
    }
}
