/*
 * Code-behind for an Avalonia view that forwards button clicks to asynchronous add and edit
 * actions on its view model. One shared handler reads the clicked button's Tag text and awaits the
 * matching view model method.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class UcPressureControllerView : MaskeView
    {
        public UcPressureControllerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being async void, the handler returns to its caller at the first await, so the caller
        /// cannot wait for the action to finish.
        /// </summary>
        private async void OnInterogationButtonClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Without the expected view model as DataContext, clicks do nothing.
            if (this.DataContext is not UcPressureControllerViewModel vm) return;
            if (sender is not Button b) return;

            // A Tag that is missing, not a string, or not one of these values matches no case, so
            // the click is ignored.
            switch (b.Tag as string)
            {
                case "AddPressureSensor": await vm.BtnAddPressureSensorAsync(); break;
                case "EditPressureSensor": await vm.BtnEditPressureSensorAsync(); break;
                case "AddPressureSensorOperation": await vm.BtnAddPressureSensorOperationAsync(); break;
                case "EditPressureSensorOperation": await vm.BtnEditPressureSensorOperationAsync(); break;
                case "AddTemperatureSensor": await vm.BtnAddTemperatureSensorAsync(); break;
                case "EditTemperatureSensor": await vm.BtnEditTemperatureSensorAsync(); break;
                case "AddEmptyIndicatorKeg": await vm.BtnAddEmptyIndicatorKegAsync(); break;
                case "EditEmptyIndicatorKeg": await vm.BtnEditEmptyIndicatorKegAsync(); break;
                case "AddEmptyIndicatorTap": await vm.BtnAddEmptyIndicatorTapAsync(); break;
                case "EditEmptyIndicatorTap": await vm.BtnEditEmptyIndicatorTapAsync(); break;
            }
        }
    }
}
